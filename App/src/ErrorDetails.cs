using System;

/// <summary>
/// Which detail sections an error report shows (ErrorReport.GetDetails, tested by flag).
/// </summary>
[Flags]
internal enum ErrorDetails
{
    XN_SKEL_JOINT_GROUP_NONE = 0,
    XN_SKEL_JOINT_GROUP_HEAD = 1,
    XN_SKEL_JOINT_GROUP_BODY = 2,
    XN_SKEL_JOINT_GROUP_TRUNK_BOTTOM = 4,
}

/// <summary>
/// Where a reported error came from (ErrorReport.GetContext); the report window maps it to the
/// image it shows.
/// </summary>
internal enum ErrorSource
{
}
