/*
 * Chooses how several booleans combine: Any true, or All true.
 */
namespace zensaNix.ValueConverters
{
    public enum MultiBooleanOperation
    {
        Any = 0,
        All = 1
    }
}
