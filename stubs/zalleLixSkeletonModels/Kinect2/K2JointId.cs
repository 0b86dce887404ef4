// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels.Kinect2): the joint ids of a sensor body, written from its callers.
namespace zalleLixSkeletonModels.Kinect2
{
    /// <summary>
    /// Index of a joint in a body's joint arrays. The first 25 are the Kinect 2 joints in the
    /// sensor's own order; the rest are the extra joints of newer sensors, which follow them (a
    /// 25-joint body holds none of them).
    /// </summary>
    public enum K2JointId
    {
        SpineBase = 0,
        SpineMid = 1,
        Neck = 2,
        Head = 3,
        ShoulderLeft = 4,
        ElbowLeft = 5,
        WristLeft = 6,
        HandLeft = 7,
        ShoulderRight = 8,
        ElbowRight = 9,
        WristRight = 10,
        HandRight = 11,
        HipLeft = 12,
        KneeLeft = 13,
        AnkleLeft = 14,
        FootLeft = 15,
        HipRight = 16,
        KneeRight = 17,
        AnkleRight = 18,
        FootRight = 19,
        SpineShoulder = 20,
        HandTipLeft = 21,
        ThumbLeft = 22,
        HandTipRight = 23,
        ThumbRight = 24,
        Thumb = 25,
        SpineNaval = 26,
        SpinePelvis = 27,
        SpineThorax = 28,
        WaistLeft = 29,
        WaistRight = 30,
    }
}
