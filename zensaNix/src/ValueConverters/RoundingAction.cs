/*
 * Chooses how a value is rounded: to nearest, down or up.
 */
namespace zensaNix.ValueConverters
{
    public enum RoundingAction
    {
        Round = 0,
        Floor = 1,
        Ceiling = 2
    }
}
