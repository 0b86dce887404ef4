/*
 * Lists three sources for joint data, two manual detail levels and one skin-based, each with a
 * Description label.
 */
namespace Editor.Shortcuts
{
    public enum JointDataSource
    {
        [System.ComponentModel.Description("Manual with less details")]
        ManualRough,
        [System.ComponentModel.Description("Manual with more details")]
        ManualDetailed,
        [System.ComponentModel.Description("Generated from skin")]
        SkinBased
    }
}
