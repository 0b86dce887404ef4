/*
 * Common read-only access to an element's opaque Data byte array.
 */
namespace ellaZa.Format
{
    public interface IDataReadonly
    {
        byte[] Data { get; }
    }
}
