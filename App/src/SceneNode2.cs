using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using SharpDX;
using SharpDX.Toolkit.Graphics;

  /// <summary>
  /// Represents a node of a hierarchy that is read from and written to xml.
  /// </summary>
  internal sealed class SceneNode2 : XmlSerializable {
    public SceneNode2 Parent;
    private string kind;
    private string name;
    private string identifier;
    private string tag;
    private XmlDataWriter cachedTransform;
    private XmlDataWriter transform = new XmlDataWriter();
    private readonly IList<TextElement3> components = new List<TextElement3>();
    private readonly IList<SceneNode2> children = new List<SceneNode2>();
    public List<ProfileCollection> Channels = new List<ProfileCollection>();
    public List<XmlDocumentItem> Materials = new List<XmlDocumentItem>();
    private readonly IList<XmlItem> cameras = new List<XmlItem>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SceneNode2"/> class.
    /// </summary>
    public SceneNode2() {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SceneNode2"/> class from an xml file.
    /// </summary>
    /// <param name="stream">The xml stream to read from.</param>
    public SceneNode2(XmlReader stream) {
      // The field initializers already create these collections; assigning fresh ones here leaves
      // a node read from XML starting with an identity-free empty state regardless of what the
      // field declarations do.
      transform = new XmlDataWriter();
      components = new List<TextElement3>();
      children = new List<SceneNode2>();
      Channels = new List<ProfileCollection>();
      Materials = new List<XmlDocumentItem>();
      cameras = new List<XmlItem>();

      if (stream == null) {
        throw new ArgumentNullException(ResourceStrings4.GetString(-194543701));
      }

      // The element name checked here is the same one written by WriteXml and matched for nested
      // child nodes below, so a written node reads back through this constructor.
      XmlSerializable.ExpectElement(stream, ResourceStrings4.GetString(-194543706));
      SetKind(XmlSerializable.ReadOptionalAttribute(stream, ResourceStrings4.GetString(-194549043), false));
      Name = XmlSerializable.ReadOptionalAttribute(stream, ResourceStrings4.GetString(-194549184), false);
      SetIdentifier(XmlSerializable.ReadOptionalAttribute(stream, ResourceStrings4.GetString(-194550696), false));
      SetTag(XmlSerializable.ReadOptionalAttribute(stream, ResourceStrings4.GetString(-194549157), false));

      // Each recognised child element is dispatched by name in document order; component elements
      // go through AddComponent, so the local transform is built up in the order the components
      // appear.
      XmlSerializable.ReadElements(stream, new Dictionary<string, Action>() {
        { ResourceStrings4.GetString(-194556574), () => ReadDataComponent(stream) },
        { ResourceStrings4.GetString(-194543695), () => ReadAxisRotation(stream) },
        { ResourceStrings4.GetString(-194543666), () => ReadPositionKey(stream) },
        { ResourceStrings4.GetString(-194543650), () => ReadScaleComponent(stream) },
        { ResourceStrings4.GetString(-194544331), () => Channels.Add(new ProfileCollection(stream)) },
        { ResourceStrings4.GetString(-194544224), () => Materials.Add(new XmlDocumentItem(stream)) },
        { ResourceStrings4.GetString(-194544369), () => GetCameras().Add(new XmlItem(stream)) },
        { ResourceStrings4.GetString(-194543706), () => GetChildren().Add(new SceneNode2(stream)) },
      });

      // Children are created before this node finishes reading, so the back reference is set only
      // once all of them are in the list.
      foreach (var q in GetChildren()) {
        q.Parent = this;
      }

      // A node read with no components gets exactly one default data component, so
      // GetComponentCount is never zero after this constructor.
      if (GetComponentCount() == 0) {
        var w = new XmlDataWriter();
        w.SetText(ResourceStrings4.GetString(-194574794));
        AddComponent(w);
      }

      // Advances the reader past the end of this node's element so the caller continues with the
      // next sibling.
      stream.Skip();
    }

    private void ReadDataComponent(XmlReader stream) {
      var t = new XmlDataWriter(stream);
      AddComponent(t);
    }

    private void ReadScaleComponent(XmlReader stream) {
      var t = new ScaleComponent(stream);
      AddComponent(t);
    }

    private void ReadAxisRotation(XmlReader stream) {
      var t = new AxisRotation(stream);
      AddComponent(t);
    }

    private void ReadPositionKey(XmlReader stream) {
      var t = new PositionKey(stream);
      AddComponent(t);
    }

    /// <summary>
    /// Adds the supplied component and applies its matrix to the local transform.
    /// </summary>
    /// <param name="child">The component to add.</param>
    public void AddComponent(TextElement3 child) {
      this.components.Add(child);
      // The component's matrix is multiplied on the left of the current transform, so with
      // row-vector SharpDX matrices a later component is applied before earlier ones.
      this.transform.SetMatrix(child.GetMatrix() * this.transform.GetMatrix2());
    }

    /// <summary>
    /// Removes all the components.
    /// </summary>
    public void ClearComponents() {
      // The local transform goes back to identity, so components added after this compose anew.
      this.components.Clear();
      this.transform.SetMatrix(Matrix.Identity);
    }

    /// <summary>
    /// Writes the data contained within this node to the supplied stream.
    /// </summary>
    /// <param name="stream">The stream to write.</param>
    /// <exception cref="ArgumentNullException">stream is null.</exception>
    public override void WriteXml(XmlWriter stream) {
      if (stream == null) {
        throw new ArgumentNullException(ResourceStrings4.GetString(-194543638));
      }

      stream.WriteStartElement(ResourceStrings4.GetString(-194543706));
      XmlSerializable.WriteAttribute(stream, ResourceStrings4.GetString(-194549043), this.GetKind());
      XmlSerializable.WriteAttribute(stream, ResourceStrings4.GetString(-194549184), this.Name);
      XmlSerializable.WriteAttribute(stream, ResourceStrings4.GetString(-194550696), this.GetIdentifier());
      XmlSerializable.WriteAttribute(stream, ResourceStrings4.GetString(-194549157), this.GetTag());

      // Components are written before children, channels, materials and cameras; the reader
      // matches by element name, so this order is for the output layout only.
      XmlSerializable.WriteXmlList<TextElement3>(stream, this.components, null);
      XmlSerializable.WriteXmlList<SceneNode2>(stream, this.GetChildren(), null);

      XmlSerializable.WriteXmlList<ProfileCollection>(stream, this.Channels, null);
      XmlSerializable.WriteXmlList<XmlDocumentItem>(stream, this.Materials, null);
      XmlSerializable.WriteXmlList<XmlItem>(stream, this.GetCameras(), null);

      stream.WriteEndElement();
    }
  
    /// <summary>
    /// Gets the transform applied to this instance, taking into account parent transformations.
    /// </summary>
    /// <returns>A matrix representing the transformation.</returns>
    public Matrix ComputeWorldMatrix() {
      if (this.Parent == null) {
        return this.transform.GetMatrix2();
      } else {
        // Local times parent world: with SharpDX row vectors the local transform applies first,
        // then each ancestor outward up to the root.
        return this.transform.GetMatrix2() * Parent.ComputeWorldMatrix();
      }
    }

    /// <summary>
    /// Gets the transform rotation applied to this instance, taking into account parent transformations.
    /// </summary>
    /// <returns>A quaternion representing the transformation.</returns>
    public Quaternion ComputeWorldRotation() {
      if (this.Parent == null) {
        return this.transform.GetRotation();
      } else {
        // Quaternion order is parent first, the reverse of the matrix product order used in
        // ComputeWorldMatrix.
        return this.Parent.ComputeWorldRotation() * this.transform.GetRotation();
      }
    }

    /// <summary>
    /// Gets the kind of this node.
    /// </summary>
    public string GetKind() {
      return this.kind;
    }

    /// <summary>
    /// Sets the kind of this node.
    /// </summary>
    public void SetKind(string kind) {
      this.kind = kind;
    }

    /// <summary>
    /// Gets the name of this node.
    /// </summary>
    public string Name {
      get {
        return this.name;
      }

      set {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets the identifier of this node.
    /// </summary>
    public string GetIdentifier() {
      return this.identifier;
    }

    /// <summary>
    /// Sets the identifier of this node.
    /// </summary>
    public void SetIdentifier(string identifier) {
      this.identifier = identifier;
    }

    /// <summary>
    /// Gets the tag of this node.
    /// </summary>
    public string GetTag() {
      return this.tag;
    }

    /// <summary>
    /// Sets the tag of this node.
    /// </summary>
    public void SetTag(string tag) {
      this.tag = tag;
    }

    /// <summary>
    /// Gets the world transform of this node.
    /// </summary>
    public XmlDataWriter GetWorldTransform() {
      // Once SetCachedTransform has been called this node returns that value and ignores its own
      // local matrix and any parent change.
      if (this.cachedTransform != null) {
        return this.cachedTransform;
      }

      var outValue = new XmlDataWriter();
      if (Parent != null) {
        // Uses the parent's GetWorldTransform, so a cached transform on any ancestor is picked up
        // by every descendant.
        outValue.SetMatrix(GetLocalMatrix() * Parent.GetWorldTransform().GetMatrix2());
      }
      else {
        outValue.SetMatrix(GetLocalMatrix());
      }
      // The computed value is not stored; only SetCachedTransform fills the cache.
      return outValue;
    }

    /// <summary>
    /// Sets the cached world transform of this node to the supplied matrix.
    /// </summary>
    /// <param name="trackerTransform">The matrix containing the transform to be set.</param>
    public void SetCachedTransform(Matrix trackerTransform) {
      cachedTransform = new XmlDataWriter();
      cachedTransform.SetMatrix(trackerTransform);
    }

    /// <summary>
    /// Gets the transform of this node relative to its parent; a node without a parent returns its world transform.
    /// </summary>
    public XmlDataWriter GetRelativeTransform() {
      if (this.Parent == null) {
        return this.GetWorldTransform();
      } else {
        var outValue = new XmlDataWriter();
        // Inverting the parent's world matrix removes the parent part, leaving the node's
        // transform in the parent's space; a singular parent matrix gives no meaningful result.
        outValue.SetMatrix(GetWorldTransform().GetMatrix2() * Matrix.Invert(this.Parent.GetWorldTransform().GetMatrix2()));
        return outValue;
      }
    }

    /// <summary>
    /// Gets the transform for this instance,  NOT taking into account parent transformations.
    /// </summary>
    /// <returns>A matrix representing the transformation.</returns>
    public Matrix GetLocalMatrix() {
      return this.transform.GetMatrix2();
    }

    /// <summary>
    /// Gets the translation vector of the local transform, NOT taking into account parent transformations.
    /// </summary>
    /// <returns>A vector taken from the transformation.</returns>
    public Vector3 GetLocalPosition() {
      return this.transform.GetTranslation();
    }

    /// <summary>
    /// Gets the rotation for this instance,  NOT taking into account parent transformations.
    /// </summary>
    /// <returns>A quaternion representing the rotation.</returns>
    public Quaternion GetLocalRotation() {
      return this.transform.GetRotation();
    }

    /// <summary>
    /// Gets the scale vector of the local transform, NOT taking into account parent transformations.
    /// </summary>
    /// <returns>A vector taken from the transformation.</returns>
    public Vector3 GetLocalScale() {
      return this.transform.GetScale();
    }

    /// <summary>
    /// Gets the number of components of this instance.
    /// </summary>
    public int GetComponentCount() {
      return this.components.Count;
    }

    /// <summary>
    /// Gets the component with the index.
    /// </summary>
    /// <param name="index">The index of the component to retrieve</param>
    /// <returns>The component with the supplied index</returns>
    public TextElement3 GetComponentAt(int index) {
      return this.components[index];
    }
  
    /// <summary>
    /// Gets the component with the name.
    /// </summary>
    /// <param name="name">The name of the component to retrieve</param>
    /// <returns>The component with the supplied name.</returns>
    public TextElement3 FindComponent(string name) {
      for (int i = 0; i < this.components.Count; i++) {
        // Returns the first component whose text matches; later duplicates are never found. No
        // match gives null.
        if (this.components[i].GetText() == name) {
          return this.components[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the collection of child nodes
    /// </summary>
    public IList<SceneNode2> GetChildren() {
      return (this.children);
    }

    /// <summary>
    /// Gets the collection of cameras
    /// </summary>
    public IList<XmlItem> GetCameras() {
      return (this.cameras);
    }

    public int CountTagged() {
      int handlersCount = 0;

      foreach (SceneNode2 joint in GetChildren()) {
        // Only direct children are counted, not deeper descendants.
        if (joint.GetTag() == ResourceStrings4.GetString(-194549394)) {
          handlersCount++;
        }
      }
      return handlersCount;
    }

    /// <summary>
    /// Provides an equality comparison of two nodes.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the two objects are equal; othwerwise, false.</returns>
    public override bool Equals(object obj) {
      var o = obj as SceneNode2;
      if ((object)o == null) {
        return false;
      }

      // Identifier and cameras take no part in equality, and the parent is not compared; children
      // are compared recursively in order.
      return o.GetKind() == GetKind() &&
        o.Name == Name &&
        o.GetTag() == GetTag() &&
        XmlSerializable.SequenceEqual<ProfileCollection>(o.Channels, Channels) &&
        XmlSerializable.SequenceEqual<XmlDocumentItem>(o.Materials, Materials) &&
        XmlSerializable.SequenceEqual<TextElement3>(o.components, components) &&
        XmlSerializable.SequenceEqual<SceneNode2>(o.GetChildren(), GetChildren());
    }

    /// <summary>
    /// Gets a unique value representing this type.
    /// </summary>
    /// <returns>A unique value representing this type</returns>
    public override int GetHashCode() {
      // Uses the same fields as Equals so equal nodes hash alike; null strings hash as empty
      // strings.
      return (GetKind() ?? string.Empty).GetHashCode() ^
        (Name ?? string.Empty).GetHashCode() ^
        (GetTag() ?? string.Empty).GetHashCode() ^
        XmlSerializable.SequenceHashCode<ProfileCollection>(Channels) ^
        XmlSerializable.SequenceHashCode<XmlDocumentItem>(Materials) ^
        XmlSerializable.SequenceHashCode<TextElement3>(components) ^
        XmlSerializable.SequenceHashCode<SceneNode2>(GetChildren());
    }

    /// <summary>
    /// Provides a comparison of specified types
    /// </summary>
    /// <param name="left">The first object to compare</param>
    /// <param name="right">The second object to compare</param>
    /// <returns>true if the objects are equal.</returns>
    public static bool operator ==(SceneNode2 left, SceneNode2 right) {
      // The object casts avoid calling this operator recursively; two nulls are equal, null and
      // non-null are not.
      if ((object)left == null) {
        return (object)right == null;
      }

      return left.Equals(right);
    }

    /// <summary>
    /// Provides a comparison of specified types
    /// </summary>
    /// <param name="left">The first object to compare</param>
    /// <param name="right">The second object to compare</param>
    /// <returns>false if the objects are equal.</returns>
    public static bool operator !=(SceneNode2 left, SceneNode2 right) {
      return !(left == right);
    }
  }
