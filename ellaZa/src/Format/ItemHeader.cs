/*
 * Models one item's header: a short TypeId, device model and unique name, key-value device
 * properties and opaque Data. It is built empty, from an IDeviceDescriptor, or copied from an
 * IItemHeaderReadonly. It serializes between ItemHeaderBeginMarker and ItemHeaderEndMarker, with
 * Read mirroring Write's order.
 */
using System.Collections.Generic;
using System.IO;

namespace ellaZa.Format
{
    public sealed class ItemHeader : IElement, IItemHeaderReadonly
    {
        public readonly List<KeyValuePair<string, string>> DeviceProperties = new List<KeyValuePair<string, string>>();

        public ItemHeader()
        {
        }

        /// <summary>
        /// A null descriptor leaves every field at its default; TypeId stays 0 either way, since a
        /// descriptor carries none.
        /// </summary>
        public ItemHeader(IDeviceDescriptor deviceDescr)
        {
            if (deviceDescr != null)
            {
                DeviceModel = deviceDescr.DeviceModel;
                UniqueDeviceName = deviceDescr.UniqueDeviceName;
                DeviceProperties.AddRange(deviceDescr.DeviceProperties);
            }
        }

        /// <summary>
        /// Copies fields one by one; Data keeps the same array reference, and itemHeader must not
        /// be null.
        /// </summary>
        public ItemHeader(IItemHeaderReadonly itemHeader)
        {
            Data = itemHeader.Data;
            DeviceModel = itemHeader.DeviceModel;
            TypeId = itemHeader.TypeId;
            UniqueDeviceName = itemHeader.UniqueDeviceName;

            foreach (var it in itemHeader.DeviceProperties)
            {
                DeviceProperties.Add(it);
            }
        }


        public short TypeId { get; set; }

        public string DeviceModel { get; set; }

        public string UniqueDeviceName { get; set; }

        IEnumerable<KeyValuePair<string, string>> IDeviceDescriptor.DeviceProperties
        {
            get { return DeviceProperties; }
        }

        public byte[] Data { get; set; }


        /// <summary>
        /// On-disk order is TypeId, model, unique name, properties, Data; null strings are written
        /// as empty and read back as empty.
        /// </summary>
        void IElement.Write(BinaryWriter writer)
        {
            writer.Write(Markers.ItemHeaderBeginMarker);

            writer.Write(TypeId);
            writer.Write(DeviceModel ?? string.Empty);
            writer.Write(UniqueDeviceName ?? string.Empty);
            DeviceProperties.Write(writer);
            writer.WriteData(Data);

            writer.Write(Markers.ItemHeaderEndMarker);
        }

        void IElement.Read(BinaryReader reader)
        {
            reader.CheckMarker(Markers.ItemHeaderBeginMarker);

            TypeId = reader.ReadInt16();
            DeviceModel = reader.ReadString();
            UniqueDeviceName = reader.ReadString();
            DeviceProperties.Read(reader);
            Data = reader.ReadData();

            reader.CheckMarker(Markers.ItemHeaderEndMarker);
        }


        public override bool Equals(object obj)
        {
            var v = obj as ItemHeader;

            if (ReferenceEquals(v, null))
                return false;

            if (!Data.DeepEquals(v.Data))
                return false;

            // Null and empty strings compare equal here, mirroring Write, which stores null as
            // empty.
            if ((DeviceModel ?? string.Empty) != (v.DeviceModel ?? string.Empty))
                return false;

            if ((UniqueDeviceName ?? string.Empty) != (v.UniqueDeviceName ?? string.Empty))
                return false;

            if (!DeviceProperties.DeepEquals(v.DeviceProperties))
                return false;

            return TypeId == v.TypeId;
        }

        /// <summary>
        /// Hashes the members Equals compares, with null strings as empty, so equal headers get
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Data.GetDeepHashCode()
                   ^ (DeviceModel ?? string.Empty).GetHashCode()
                   ^ (UniqueDeviceName ?? string.Empty).GetHashCode()
                   ^ DeviceProperties.GetDeepHashCode()
                   ^ TypeId;
        }
    }
}
