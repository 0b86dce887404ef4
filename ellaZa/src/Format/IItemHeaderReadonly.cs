/*
 * Read-only item header view adding a short TypeId to data and device description.
 */
namespace ellaZa.Format
{
    public interface IItemHeaderReadonly : IDataReadonly, IDeviceDescriptor
    {
        short TypeId { get; }
    }
}
