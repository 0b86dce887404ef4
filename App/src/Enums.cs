/// <summary>
/// Ok is 0, so default(NativeResult) reads as Ok.
/// </summary>
internal enum NativeResult : int
{
    Ok = 0,
    Failed = 1,
    InvalidArgument = 2,
    BufferTooSmall = 3,
}

/// <summary>
/// Yuv422, Yuy2 and Yuyv share value 1, so they compare equal. A switch can hold only one of them
/// as a case label, and ToString may print any of the three.
/// </summary>
internal enum PixelFormat3 : int
{
    Unknown = 0,
    Yuv422 = 1,
    Yuy2 = 1,
    Yuyv = 1,
    I420 = 2,
}

internal enum Pivot : int
{
    Xyz = 0,
    Xzy = 1,
    Yzx = 2,
    Yxz = 3,
    Zxy = 4,
    Zyx = 5,
}

/// <summary>
/// Level of the native FBX library's log messages; the values are the library's own.
/// </summary>
internal enum LogLevel : int
{
}

/// <summary>
/// Native FBX transform field stored in PartRecord; the values are the library's own.
/// </summary>
internal enum BoneRef : int
{
}

internal enum OutlineStyle : int
{
    Ellipses = 0,
    Lines = 1,
    BigMiddle = 2,
}

/// <summary>
/// Values run from 0 to 32 without gaps, so Unknown (33) equals the number of named bones.
/// </summary>
public enum BoneId : int
{
    Root = 0,
    LowerSpine = 1,
    MiddleSpine = 2,
    Chest = 3,
    Neck = 4,
    Head = 5,
    HeadTop = 6,
    NeckToShoulderLeft = 7,
    NeckToShoulderEndLeft = 8,
    NeckToShoulderRight = 9,
    NeckToShoulderEndRight = 10,
    HipLeft = 11,
    HipEndLeft = 12,
    HipRight = 13,
    HipEndRight = 14,
    ClavicleLeft = 15,
    ShoulderLeft = 16,
    ElbowLeft = 17,
    WristLeft = 18,
    ClavicleRight = 19,
    ShoulderRight = 20,
    ElbowRight = 21,
    WristRight = 22,
    ThighParentLeft = 23,
    ThighLeft = 24,
    ShinLeft = 25,
    FootLeft = 26,
    ToeLeft = 27,
    ThighParentRight = 28,
    ThighRight = 29,
    ShinRight = 30,
    FootRight = 31,
    ToeRight = 32,
    Unknown = 33,
}
