/*
 * Describes a device by model, unique name and key-value properties; ItemHeader copies these.
 */
using System.Collections.Generic;

namespace ellaZa.Format
{
    public interface IDeviceDescriptor
    {
        string DeviceModel { get; }

        string UniqueDeviceName { get; }

        IEnumerable<KeyValuePair<string, string>> DeviceProperties { get; }
    }
}
