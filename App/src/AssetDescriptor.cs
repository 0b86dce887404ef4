using System;

/// <summary>
/// The joint groups a source reports (ISource.GetResult); FlagMapper turns them into ErrorDetails.
/// </summary>
[Flags]
internal enum AssetDescriptor
{
    Unavailable = 0,
    XN_SKEL_JOINT_GROUP_HEAD = 1,
    XN_SKEL_JOINT_GROUP_BODY = 2,
    XN_SKEL_JOINT_GROUP_TRUNK_BOTTOM = 4
}
