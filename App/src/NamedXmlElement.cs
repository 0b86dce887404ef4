/*
 * Holds one keyed, named XML element with an optional configuration-section child. It reads the
 * element from an XmlReader, and WriteXml writes it back using the same element and attribute name
 * strings as the constructor. Equals, GetHashCode and the operators compare by value.
 * ApplyTransform pushes a matrix into every mesh handler of the child.
 */
using System;
using System.Collections.Generic;
using System.Xml;

    sealed class NamedXmlElement : XmlSerializable
    {
        private string _key;
        private string _name;
        public ConfigurationSection Child;

        public NamedXmlElement(XmlReader r)
        {
            if (r == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-194550804));
            ExpectElement(r, ResourceStrings4.GetString(-194551445));
            SetKey(ReadOptionalAttribute(r, ResourceStrings4.GetString(-194549043), false));
            Name = ReadOptionalAttribute(r, ResourceStrings4.GetString(-194549184), false);

            ReadElements(r, new Dictionary<string, Action>
            {
                { ResourceStrings4.GetString(-194550809), delegate { Child = new ConfigurationSection(r); }}
            });
            r.Skip();
        }

        public string GetKey()
        {
            return _key;
        }

        public void SetKey(string value)
        {
            _key = value;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public void ApplyTransform(SharpDX.Matrix matrix)
        {
            if (Child != null)
            {
                // The foreach casts each handler to XmlMeshBase, so a handler of any other type
                // throws InvalidCastException.
                foreach (XmlMeshBase mesh in Child.GetHandlers())
                {
                    mesh.TransformVertices(matrix);
                }
            }
        }

        public static NamedXmlElement FindByKey(IList<NamedXmlElement> items, string key)
        {
            foreach (NamedXmlElement item in items)
            {
                // The stored key is compared with a fixed prefix in front, so callers pass the
                // prefixed form; an item whose key is null matches the bare prefix.
                if (ResourceStrings4.GetString(-194566019) + item.GetKey() == key)
                    return item;
            }
            // Returns null when nothing matches; if keys repeat, the first match in list order
            // wins.
            return null;
        }

        public override void WriteXml(XmlWriter w)
        {
            if (w == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-194550798));
            w.WriteStartElement(ResourceStrings4.GetString(-194551445));
            WriteAttribute(w, ResourceStrings4.GetString(-194549043), GetKey());
            WriteAttribute(w, ResourceStrings4.GetString(-194549184), Name);
            WriteXmlObject(w, Child);
            w.WriteEndElement();
        }

        public override bool Equals(object other)
        {
            NamedXmlElement o = other as NamedXmlElement;
            if ((object) o == null)
                return false;

            return o.Name == Name &&
                o.GetKey() == GetKey() &&
                o.Child == Child;
        }

        public override int GetHashCode()
        {
            // A null key, name or child hashes as empty or zero; because of the XOR, key "a" with
            // name "b" hashes the same as key "b" with name "a".
            return (GetKey() ?? string.Empty).GetHashCode() ^
                (Name ?? string.Empty).GetHashCode() ^
                (Child == null ? 0 : Child.GetHashCode());
        }

        public static bool operator ==(NamedXmlElement left, NamedXmlElement right)
        {
            // Two nulls are equal and a null never equals a non-null; otherwise Equals decides.
            if ((object) left == null)
                return (object) right == null;

            return left.Equals(right);
        }

        public static bool operator !=(NamedXmlElement left, NamedXmlElement right)
        {
            return !(left == right);
        }
    }
