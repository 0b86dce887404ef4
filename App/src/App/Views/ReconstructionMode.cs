/*
 * Four reconstruction choices, manual at two detail levels or generated as surface or volume, each
 * with a display description.
 */
namespace App.Views;

public enum ReconstructionMode
{
    [System.ComponentModel.Description("Manual with less details")]
    ManualRough = 0,
    [System.ComponentModel.Description("Manual with more details")]
    ManualDetailed = 1,
    [System.ComponentModel.Description("Generated surface")]
    GeneratedSurface = 2,
    [System.ComponentModel.Description("Generated volume")]
    GeneratedVolume = 3,
}
