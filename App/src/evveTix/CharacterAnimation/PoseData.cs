/*
 * Stores a partial pose as rotations keyed by bone name plus an optional root translation.
 * FillFrom copies rotations out of a Pose3D into the dictionary and ApplyTo writes them back, both
 * mapping each bone to its rotation slot through Bone3D.GetDepth. The data is saved and loaded as
 * XML, and binary serialization stores that same XML text as one string, which the serialization
 * constructor parses back.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SharpDX;

using evveTix.EulerAngles;

namespace evveTix.CharacterAnimation
{
	[Serializable]
	public class PoseData : IEquatable<PoseData>, ISerializable
	{
		/// <summary>
		/// Null means the pose's translation is left alone on apply and no RootTranslation element
		/// is written.
		/// </summary>
		public Vector3? RootTranslation;
		public readonly Dictionary<string, Quaternion> BoneRotations = new Dictionary<string, Quaternion>();

		public PoseData()
		{
		}

		public PoseData(SerializationInfo info, StreamingContext context)
		{
			BoneRotations = new Dictionary<string, Quaternion>();
			using(StringReader sr = new StringReader(info.GetString("POSE")))
			{
				LoadFromXml(sr);
			}
		}

		#region XML
		private const string PoseDataElement = "PoseData";
		private const string RootTranslationElement = "RootTranslation";
		private const string BoneElement = "Bone";
		private const string NameAttribute = "Name";
		private const string SERIALIZATION_FIELD_NAME = "POSE";
		private static readonly Encoding encoding = Encoding.ASCII;

		public void FillFrom(Pose3D pose, Bone3D bone, bool includeItself, bool includeChildren)
		{
			if (pose == null)
				throw new ArgumentNullException(nameof(pose));
			if (bone == null)
				throw new ArgumentNullException(nameof(bone));
			if(includeItself)
			{
				// An existing entry with the same name is overwritten.
				BoneRotations[bone.Name] = pose.Rotations[bone.GetDepth()];
			}
			if(includeChildren)
			{
				// Children always recurse with includeItself true, so the whole subtree below the
				// bone is captured.
				foreach(Bone3D child in bone.Children)
				{
					FillFrom(pose, child, true, true);
				}
			}
		}

		public bool ApplyTo(Pose3D pose, Character3D character3D)
		{
			return ApplyTo(pose, character3D, false);
		}

		public bool ApplyTo(Pose3D pose, Character3D character3D, bool ignoreFingers)
		{
			if (pose == null)
				throw new ArgumentNullException(nameof(pose));
			if (character3D == null)
				throw new ArgumentNullException(nameof(character3D));

			if (RootTranslation.HasValue)
			{
				pose.Translation = RootTranslation.Value;
			}
			bool didChange = false;
			foreach(KeyValuePair<string, Quaternion> entry in BoneRotations)
			{
				// Names with no matching bone are skipped.
				Bone3D bone = character3D.FindBoneCaseInsensitive(entry.Key);
				if(bone != null)
				{
					if(!(ignoreFingers && bone.IsHandDescendant()))
					{
						pose.Rotations[bone.GetDepth()] = entry.Value;
						didChange = true;
					}
				}
			}
			// True only if at least one rotation was written; setting the translation alone
			// returns false.
			return didChange;
		}

		public void SaveAsXml(string path)
		{
			using(StreamWriter sw = new StreamWriter(path, false, encoding))
			{
				SaveAsXml(sw);
				sw.Close();
			}
		}

		public void SaveAsXml(Stream stream)
		{
			// Disposing the StreamWriter also closes the caller's stream.
			using(StreamWriter sw = new StreamWriter(stream, encoding))
			{
				SaveAsXml(sw);
				sw.Close();
			}
		}

		public void SaveAsXml(TextWriter writer)
		{
			XmlDocument xd = new XmlDocument();
			XmlDeclaration declaration = xd.CreateXmlDeclaration("1.0", encoding.EncodingName, null);
			xd.AppendChild(declaration);
			XmlElement root = xd.CreateElement(PoseDataElement);
			xd.AppendChild(root);
			if (RootTranslation.HasValue)
			{
				XmlElement translationElement = xd.CreateElement(RootTranslationElement);
				root.AppendChild(translationElement);
				XmlHelpers.WriteVector3(xd, translationElement, RootTranslation.Value);
			}
			// Bones are written in dictionary enumeration order, each as a Bone element with a
			// Name attribute and the rotation inside.
			foreach (KeyValuePair<string, Quaternion> bone in BoneRotations)
			{
				XmlElement node = xd.CreateElement(BoneElement);
				XmlHelpers.AddAttribute(xd, node, NameAttribute, bone.Key);
				root.AppendChild(node);
				XmlHelpers.WriteRotation(xd, node, bone.Value);
			}

			XmlWriter xw = XmlWriter.Create(writer, new XmlWriterSettings { Encoding = encoding, Indent = true });
			xd.WriteContentTo(xw);
			xw.Close();
		}

		public void LoadFromXml(string path)
		{
			using(StreamReader sr = new StreamReader(path, encoding))
			{
				LoadFromXml(sr);
				sr.Close();
			}
		}

		public void LoadFromXml(Stream stream)
		{
			using(StreamReader sr = new StreamReader(stream, encoding))
			{
				LoadFromXml(sr);
				sr.Close();
			}
		}

		public void LoadFromXml(TextReader reader)
		{
			XPathDocument xdoc = new XPathDocument(reader);
			XPathNavigator nav = xdoc.CreateNavigator();

			// Moves onto the root element; its namespace is used for all child lookups only when
			// the root carries attributes, otherwise the empty namespace is used.
			nav.MoveToChild(XPathNodeType.Element);

			string xmlnamespace = String.Empty;
			if (nav.HasAttributes)
			{
				xmlnamespace = nav.NamespaceURI;
			}

			// Both parts are reset before reading, so a document without RootTranslation or Bone
			// elements clears earlier data rather than keeping it.
			RootTranslation = null;
			XPathNodeIterator xpni = nav.SelectChildren(RootTranslationElement, xmlnamespace);
			if (xpni.MoveNext())
			{
				RootTranslation = XmlHelpers.ReadVector3(xpni.Current, xmlnamespace);
			}

			BoneRotations.Clear();
			xpni = nav.SelectChildren(BoneElement, xmlnamespace);
			while (xpni.MoveNext())
			{
				XPathNavigator boneNode = xpni.Current;
				XPathNodeIterator temp = boneNode.Select($"@{NameAttribute}");
				string boneName = temp.MoveNext() ? temp.Current.Value : null;
				// Bones with a missing or empty Name are ignored; with a repeated name the later
				// element wins.
				if (!String.IsNullOrEmpty(boneName))
				{
					BoneRotations[boneName] = XmlHelpers.ReadQuaternion(boneNode, xmlnamespace);
				}
			}
		}
		#endregion

		#region IEquatable
		public bool Equals(PoseData other)
		{
			if (other == null) return false;
			// Nullable comparison: two missing translations match, one missing and one present do
			// not.
			if (other.RootTranslation != RootTranslation) return false;
			if (other.BoneRotations.Count != BoneRotations.Count) return false;

			foreach (KeyValuePair<string, Quaternion> entry in BoneRotations)
			{
				// Rotations must match exactly by key and value; with equal counts this makes the
				// key sets identical.
				if (!other.BoneRotations.TryGetValue(entry.Key, out Quaternion value) || value != entry.Value) return false;
			}

			return true;
		}
		#endregion

		#region ISerializable
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string data;
			using(StringWriter sw = new StringWriter())
			{
				SaveAsXml(sw);
				data = sw.ToString();
			}
			// Same key the serialization constructor reads.
			info.AddValue("POSE", data);
		}

		#endregion
	}
}
