/*
 * Estimator settings: quality mode, CUDA graph use, model folder and junk-output auto-reset.
 */
namespace brideRo
{
    public struct PoseTrackingOptions
    {
        public bool HighQuality;
        public bool UseCudaGraph;
        public string ModelDir;
        public bool AutoResetAfterJunkOutput;
    }
}
