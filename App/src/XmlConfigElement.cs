/*
 * Reads a sensor element with its sensorType and GUID attributes plus one nested detail element,
 * and writes them back under the same names. GetLabel returns the sensorType value and GetCategory
 * returns the GUID value. Equality and hashing cover all three values and treat nulls explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

    sealed class XmlConfigElement: XmlSerializable
    {
        private string _sensorType;
        private string _guid;
        private NestedElement _additionalData;
        public XmlConfigElement(XmlReader r)
        {
            if (r == null)
                throw new ArgumentNullException("r");
            ExpectElement(r, "sensor");
            SetLabel(ReadOptionalAttribute(r, "sensorType", false));
            SetCategory(ReadOptionalAttribute(r, "GUID", true));

            // Each of the four accepted child names builds a NestedElement tagged with that name,
            // and they all share the single details slot through SetDetails.
            ReadElements(r, new Dictionary<string, Action> 
            {
                { "mocapSensor", delegate { SetDetails(new NestedElement(r, "mocapSensor")); }},
                { ResourceStrings4.GetString(-194544774), delegate { SetDetails(new NestedElement(r, ResourceStrings4.GetString(-194544774))); }},
                { ResourceStrings4.GetString(-194544759), delegate { SetDetails(new NestedElement(r, ResourceStrings4.GetString(-194544759))); }},
                { ResourceStrings4.GetString(-194544761), delegate { SetDetails(new NestedElement(r, ResourceStrings4.GetString(-194544761))); }}
            });
            r.Skip();
        }

        public string GetLabel()
        {
            return _sensorType;
        }

        public void SetLabel(string value)
        {
            _sensorType = value;
        }

        public string GetCategory()
        {
            return _guid;
        }

        public void SetCategory(string value)
        {
            _guid = value;
        }

        public NestedElement GetDetails()
        {
            return _additionalData;
        }

        public void SetDetails(NestedElement value)
        {
            _additionalData = value;
        }

        public override void WriteXml(XmlWriter w)
        {
            if (w == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-194544722));
            w.WriteStartElement("sensor");
            WriteAttribute(w, "sensorType", GetLabel());
            WriteAttribute(w, "GUID", GetCategory());
            WriteXmlObject(w, GetDetails());
            w.WriteEndElement();
        }

        public override bool Equals(object other)
        {
            XmlConfigElement o = other as XmlConfigElement;
            if ((object) o == null)
                return false;

            // Details are compared with NestedElement's == operator, which is reference equality
            // unless that type overloads it.
            return o.GetCategory() == GetCategory() &&
                o.GetLabel() == GetLabel() &&
                o.GetDetails() == GetDetails();
        }

        public override int GetHashCode()
        {
            // Null values hash as empty or zero, so hashing never throws; equal objects hash alike
            // only as far as NestedElement's hash agrees with its == operator.
            return (GetLabel() ?? string.Empty).GetHashCode() ^
                (GetCategory() ?? string.Empty).GetHashCode() ^
                (GetDetails() == null ? 0 : GetDetails().GetHashCode());
        }

        public static bool operator ==(XmlConfigElement left, XmlConfigElement right)
        {
            // A null on the left is handled here; a null on the right reaches Equals, whose
            // as-cast yields null and so returns false.
            if ((object) left == null)
                return (object) right == null;

            return left.Equals(right);
        }

        public static bool operator !=(XmlConfigElement left, XmlConfigElement right)
        {
            return !(left == right);
        }
    }
