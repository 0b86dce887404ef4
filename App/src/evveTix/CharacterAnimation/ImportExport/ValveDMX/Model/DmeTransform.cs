using SharpDX;
using System;
using System.Linq;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
    /// <summary>
    /// Local position and orientation of a bone or model.
    /// </summary>
    class DmeTransform : DmxElement
    {
        public const string POSITION_TAG = "position";
        public const string ORIENTATION_TAG = "orientation";

        public Vector3 position;
        public Quaternion orientation = Quaternion.Identity;

        public DmeTransform() :base()
        {
        }

        /// <summary>
        /// Both values must already be parsed as Vector3 and Quaternion; other types throw on the
        /// cast.
        /// </summary>
        public DmeTransform(DmxValue kv) : this()
        {
            position = (Vector3)kv.SubKeys[POSITION_TAG].Value;
            orientation = (Quaternion)kv.SubKeys[ORIENTATION_TAG].Value;
        }

        /// <summary>
        /// Returns a DmeTransform from a DmxValue
        /// Can resolve an element reference since transform can be an element reference or a subelement <br />
        /// Returns null if the referenced element is missing
        /// </summary>
        public static DmeTransform Create (DmxValue kv)
        {
            if (kv.Type == DmxType.AT_ELEMENT)
            {
                // If it's an element, pick the referenced element object
                kv = ((DmxElementRef)kv.Value).Object;
            }
            if (kv == null) return null;

            return new DmeTransform(kv);
        }
    }
}
