using System;
using System.Xml.XPath;
using System.Xml;
using System.Globalization;
using SharpDX;
namespace evveTix.Optics
{
   /// <summary>
   /// Represents a class for per-camera lights.
   /// </summary>
   public class Light
   {
      // position of the light in world coordinates
      protected Vector3 position;
      protected float ambientLightIntensity;

      private static string AmbientLightNodeName = ResourceStrings4.GetString(-194605684);
      private static string PointLightNodeName = ResourceStrings4.GetString(-194605665);

      private static string ValueAttributeName = ResourceStrings4.GetString(-194574463);

      /// <summary>
      /// Gets or sets the position.
      /// </summary>
      /// <value>
      /// The position.
      /// </value>
      public Vector3 Position
      {
         get { return this.position; }
         set { this.position = value; }
      }

      /// <summary>
      /// Gets or sets the ambient intensity.
      /// </summary>
      /// <value>
      /// The ambient intensity.
      /// </value>
      public float AmbientLightIntensity
      {
         get { return this.ambientLightIntensity; }
         set { this.ambientLightIntensity = value; }
      }

      /// <summary>
      /// Clone.
      /// </summary>
      /// <returns></returns> 
      public Light Clone()
      {
         // The only fields are structs and a float, so this copy is independent.
         return this.MemberwiseClone() as Light;
      }

      /// <summary>
      /// Serialize the light.
      /// </summary>
      /// <param name="doc"></param>
      /// <param name="node"></param>
      public void Serialize(XmlDocument doc, XmlNode node)
      {
         // create ambient light
         XmlElement ambientLight = doc.CreateElement(Light.AmbientLightNodeName);
         // Both nodes are appended as siblings directly under node, with no wrapper element.
         // Deserialize looks for them as children of the root.
         node.AppendChild(ambientLight);
         XmlHelpers.AddAttribute(doc, ambientLight, Light.ValueAttributeName, this.AmbientLightIntensity);

         // point light
         XmlElement pointLight = doc.CreateElement(Light.PointLightNodeName);
         node.AppendChild(pointLight);
         XmlHelpers.WriteVector3(doc, pointLight, this.Position);
      }

      /// <summary>
      /// Deserialize the light. 
      /// </summary>
      /// <param name="doc"></param>
      /// <returns></returns>
      public static Light Deserialize(XPathDocument doc)
      {
         // Returns null when the document has neither node. If either one is present, a Light is
         // created, with defaults for whatever is missing.
         Light light = null;
         XPathNavigator navigator = doc.CreateNavigator();
         navigator.MoveToChild(XPathNodeType.Element);
         string formattedClassType = String.Empty;
         if (navigator.HasAttributes)
            formattedClassType = navigator.NamespaceURI;

         XPathNodeIterator iter;
         XPathNodeIterator iterAmbient = navigator.SelectChildren(Light.AmbientLightNodeName, formattedClassType);
         // If the node is repeated, the last occurrence wins.
         while (iterAmbient.MoveNext())
         {
            if (light == null) light = new Light();
            iter = iterAmbient.Current.Select(ResourceStrings4.GetString(-194532332));
            while (iter.MoveNext())
            {
               if (iter.Current.Name == Light.ValueAttributeName)
               {
                  light.AmbientLightIntensity = float.Parse(iter.Current.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
               }
            }
         }

         XPathNodeIterator iterPoint = navigator.SelectChildren(Light.PointLightNodeName, formattedClassType);
         while (iterPoint.MoveNext())
         {
            if (light == null) light = new Light();
            // Uses the same vector helper as Camera, so the position layout matches what Serialize
            // wrote.
            light.Position = XmlHelpers.ReadVector3(iterPoint.Current, formattedClassType);
         }

         return light;
      }
   }
}
