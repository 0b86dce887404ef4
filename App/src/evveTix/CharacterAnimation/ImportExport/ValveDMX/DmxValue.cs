/*
 * Holds one parsed DMX attribute: a raw Value, its DmxType, an optional type name and, for
 * elements, named sub-attributes. The model constructors index SubKeys directly, while
 * GetSubKeyOrStub offers a lookup that never returns null.
 */
using System;
using System.Collections.Generic;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX
{
    public class DmxValue
    {
        public object Value;
        public string TypeString = null; // Only used important on ATTR_ARRAY with ELEMENTS, because it can have different elements
        public Dictionary<string, DmxValue> SubKeys;
        public DmxType Type;

        /// <summary>
        /// A missing key, or null SubKeys, yields a new stub of type AT_UNKNOWN with empty SubKeys,
        /// so chained lookups need no null checks; the stub is not stored back into SubKeys.
        /// </summary>
        public DmxValue GetSubKeyOrStub(string key)
        {
            if (SubKeys != null && SubKeys.ContainsKey(key))
                return SubKeys[key];

            return new DmxValue()
            {
                Value = null,
                TypeString = null,
                SubKeys = new Dictionary<string, DmxValue>(),
                Type = DmxType.AT_UNKNOWN
            };
        }

        public override string ToString()
        {
            string str = null;

            if (Value != null)
            {
                // Arrays show only their length, e.g. three elements print as "Array value[3].";
                // the text shows TypeString, not Type.
                if (Value is DmxValue[])
                {
                    var values = (DmxValue[])Value;
                    str = $"Array value[{values.Length}].";
                }
                else
                {
                    str = Value.ToString();
                }
            }

            string ret = $"Type={TypeString} Value={str} ";
            if (SubKeys != null)
            {
                ret += $"SubKeys.Count={SubKeys.Count}.";
            }
            else
            {
                ret += $"SubKeys=null.";
            }

            return ret;
        }
    }
}
