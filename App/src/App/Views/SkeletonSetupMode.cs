/*
 * Names three ways to set up a skeleton: two manual modes with less or more detail, and one
 * generated from the skin.
 */
namespace App.Views
{
    public enum SkeletonSetupMode
    {
        [System.ComponentModel.Description("Manual with less details")]
        ManualRough = 0,
        [System.ComponentModel.Description("Manual with more details")]
        ManualDetailed = 1,
        [System.ComponentModel.Description("Generated from skin")]
        SkinBased = 2
    }
}
