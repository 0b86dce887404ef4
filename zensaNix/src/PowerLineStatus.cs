/*
 * Byte-sized power line state: Offline is 0 and Online is 1.
 */
namespace zensaNix
{
    public enum PowerLineStatus : byte
    {
        Offline = 0,
        Online = 1
    }
}
