/*
 * Lists the two file selector modes, Open as 0 and Save as 1.
 */
namespace zensaNix
{
    public enum FileSelectorMode
    {
        Open = 0,
        Save = 1
    }
}
