/*
 * Holds two integer threshold constants, 10 and 15, shared at compile time.
 */
namespace ellaZa.Background
{
    static class ColorThreasholds
    {
        public const int THREASHOLD_COLOR_DIFF = 10;

        public const int THREASHOLD_COLOR_DIFF2 = 15;
    }
}
