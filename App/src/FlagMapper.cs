internal static class FlagMapper
{
    public static ErrorDetails MapFlags(this AssetDescriptor a)
    {
        ErrorDetails result = ErrorDetails.XN_SKEL_JOINT_GROUP_NONE;

        if (0 != (a & AssetDescriptor.XN_SKEL_JOINT_GROUP_HEAD))
            result |= ErrorDetails.XN_SKEL_JOINT_GROUP_HEAD;

        if (0 != (a & AssetDescriptor.XN_SKEL_JOINT_GROUP_BODY))
            result |= ErrorDetails.XN_SKEL_JOINT_GROUP_BODY;

        if (0 != (a & AssetDescriptor.XN_SKEL_JOINT_GROUP_TRUNK_BOTTOM))
            result |= ErrorDetails.XN_SKEL_JOINT_GROUP_TRUNK_BOTTOM;

        return result;
    }
}
