// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels): the sensor skeleton models, written from their callers.
namespace zalleLixSkeletonModels
{
    /// <summary>
    /// The skeleton model that a depth sensor records with its frames.
    /// </summary>
    public enum SkeletonModel
    {
        FullBody
    }

    /// <summary>
    /// How well the sensor sees a joint.
    /// </summary>
    public enum TrackingStatus : byte
    {
        NotTracked,
        Inferred,
        Tracked
    }
}
