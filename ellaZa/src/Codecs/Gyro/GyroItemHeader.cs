/*
 * Describes a gyro track and converts itself to and from bytes: two flags stored as one-byte
 * booleans, then tagged optional fields handled by a shared OptionalFieldsDescriptor. Field 1
 * carries calibration text as UTF-8 and field 2 the maximum item size as a 4-byte integer.
 * Equality and hashing cover the flags and every registered field.
 */
using System;
using System.IO;
using System.Text;

namespace ellaZa.Codecs.Gyro
{
    public class GyroItemHeader : IGyroItemHeaderReadonly
    {
        private const int FIELD_ID_CALIBRATION_INFO = 1;
        private const int FIELD_ID_MAX_ITEM_DATA_SIZE_IN_BYTES = 2;

        private static readonly OptionalFieldsDescriptor<GyroItemHeader> optionalFields;

        public GyroItemHeader()
        {
            // Defaults to 40 bytes, the size of a rotation and its timestamp with no raw packets;
            // FromBinary changes it only through the field 2 reader.
            this.MaxItemDataSizeInBytes = GyroBinaryWriter.MinimumSizeInBytes;
        }

        public bool HasMagnitometer { get; set; }
        public bool IsCalibrated { get; set; }
        public Int32 MaxItemDataSizeInBytes { get; set; }
        public String CalibrationInformation { get; set; }

        internal byte[] ToBinary()
        {
            using (var m = new MemoryStream())
            {
                using (var writer = new BinaryWriter(m))
                {
                    writer.Write(HasMagnitometer);
                    writer.Write(IsCalibrated);
                    optionalFields.WriteFieldsOf(this, writer);
                }

                return m.ToArray();
            }
        }

        internal void FromBinary(byte[] data)
        {
            if (data == null)
                throw new FileFormatException();

            using (var m = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(m))
                {
                    HasMagnitometer = reader.ReadBoolean();
                    IsCalibrated = reader.ReadBoolean();
                    optionalFields.ReadFieldsOf(this, reader);
                }
            }

            // Checked only after all fields are read because field 2 is the source of this value;
            // a negative size is rejected as a format error.
            if (MaxItemDataSizeInBytes < 0)
                throw new FileFormatException();
        }

        static GyroItemHeader()
        {
            optionalFields = new OptionalFieldsDescriptor<GyroItemHeader>();
            // A null CalibrationInformation is written as an empty string, so it reads back as
            // empty rather than null.
            optionalFields.RegisterField(
                FIELD_ID_CALIBRATION_INFO,
                h => Encoding.UTF8.GetBytes(h.CalibrationInformation ?? string.Empty),
                (h, data) => h.CalibrationInformation = new string(Encoding.UTF8.GetChars(data)));

            optionalFields.RegisterField(
                FIELD_ID_MAX_ITEM_DATA_SIZE_IN_BYTES,
                h => BitConverter.GetBytes(h.MaxItemDataSizeInBytes),
                (h, data) => h.MaxItemDataSizeInBytes = BitConverter.ToInt32(data, 0));
        }
        
        public override bool Equals(object obj)
        {
            GyroItemHeader header = obj as GyroItemHeader;
            if (ReferenceEquals(header, null))
                return false;
            
            return this.HasMagnitometer == header.HasMagnitometer &&
                this.IsCalibrated == header.IsCalibrated &&
                optionalFields.FieldsValuesAreEqual(this, header);
        }

        /// <summary>
        /// XOR of the same parts Equals compares, so equal headers hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return this.HasMagnitometer.GetHashCode() ^
                this.IsCalibrated.GetHashCode() ^
                optionalFields.GetHashCodeOfFieldsValues(this);
        }


    }
}
