/*
 * Describes a sensor attached to a character bone: its orientation offsets, local translation,
 * prop model, display settings and neck options. Clone copies the fields one by one. Equals,
 * GetHashCode and the operators compare every field except ApplyRotationToNeck and
 * HeadToNeckRatio, and bone names compare without regard to case.
 */
namespace evveTix.MotionCapture.Persistence
{
    #region Using Directives
    using evveTix.MotionCapture;
    using SharpDX;
    using System;
    #endregion

    public class GyroSensorHeader : ICloneable, IEquatable<GyroSensorHeader>
    {
        public int CharacterIndex;
        public string AttachedToBone;
        /// <summary>
        /// Equality compares nullable values: two nulls are equal, and null never equals a value.
        /// </summary>
        public Quaternion? RawToWorldRotation;
        public Vector3 LocalTranslation;
        public Quaternion? SensorToBoneRotation;
        public GyroSensor.PropVisualizerModel PropModel;
        public Color DisplayColor;
        public bool ShowAxes;
        public bool ApplyRotationToNeck;
        public float HeadToNeckRatio;

        /// <summary>
        /// Field-by-field copy. The bone name string is shared, not duplicated.
        /// </summary>
        public object Clone()
        {
            GyroSensorHeader clone = new GyroSensorHeader();
            clone.CharacterIndex = CharacterIndex;
            clone.AttachedToBone = AttachedToBone;
            clone.RawToWorldRotation = RawToWorldRotation;
            clone.LocalTranslation = LocalTranslation;
            clone.SensorToBoneRotation = SensorToBoneRotation;
            clone.PropModel = PropModel;
            clone.DisplayColor = DisplayColor;
            clone.ShowAxes = ShowAxes;
            clone.ApplyRotationToNeck = ApplyRotationToNeck;
            clone.HeadToNeckRatio = HeadToNeckRatio;

            return clone;
        }

        public bool Equals(GyroSensorHeader header)
        {
            if ((object)header == null)
                return false;

            // string.Compare with ignoreCase set to true treats two null names as equal, and a
            // null name as unequal to any non-null name.
            if (string.Compare(AttachedToBone, header.AttachedToBone, true) == 0 &&
                RawToWorldRotation == header.RawToWorldRotation &&
                LocalTranslation == header.LocalTranslation &&
                SensorToBoneRotation == header.SensorToBoneRotation &&
                PropModel == header.PropModel &&
                DisplayColor == header.DisplayColor &&
                ShowAxes == header.ShowAxes &&
                CharacterIndex == header.CharacterIndex)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // Returns false for null and for objects that are not a GyroSensorHeader.
            return Equals(obj as GyroSensorHeader);
        }

        public override int GetHashCode()
        {
            // Uses only the fields that Equals compares, and lowercases the bone name, so headers
            // that are equal also hash the same.
            int hashCode = CharacterIndex ^ RawToWorldRotation.GetHashCode() ^ LocalTranslation.GetHashCode() ^ SensorToBoneRotation.GetHashCode() ^ PropModel.GetHashCode() ^ DisplayColor.GetHashCode() ^ ShowAxes.GetHashCode();
            if (AttachedToBone != null)
                hashCode ^= AttachedToBone.ToLowerInvariant().GetHashCode();

            return hashCode;
        }

        public static bool operator ==(GyroSensorHeader left, GyroSensorHeader right)
        {
            // The cast to object keeps the null check from calling this operator again.
            if ((object)left == null)
            {
                return (object)right == null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(GyroSensorHeader left, GyroSensorHeader right)
        {
            return !(left == right);
        }
    }
}
