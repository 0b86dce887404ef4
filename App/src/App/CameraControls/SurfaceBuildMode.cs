/*
 * Lists four surface build modes, each carrying a Description attribute with human-readable text
 * that can be read through reflection.
 */
using System.ComponentModel;

namespace App.CameraControls
{
    public enum SurfaceBuildMode
    {
        [Description("Manual with less details")]
        ManualRough,
        [Description("Manual with more details")]
        ManualDetailed,
        [Description("Generated surface")]
        GeneratedSurface,
        [Description("Generated volume")]
        GeneratedVolume
    }
}
