/*
 * Settings for box tracking: a box count limit, a model folder and an auto-reset flag.
 */
namespace brideRo
{
    public struct BoxTrackingOptions
    {
        public int MaxBoundingBoxesCount;
        public string ModelDir;
        public bool AutoResetAfterJunkOutput;
    }
}
