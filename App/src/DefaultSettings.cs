/*
 * A SpineTrackingSolver configuration that caps iterations at 150. Its ApplyOptions sets a fixed
 * group of limits and weights before handing the viewport to the base class.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.DepthCamera;
using evveTix.Optics;

public sealed class DefaultSettings : SpineTrackingSolver {
    [System.Runtime.CompilerServices.SpecialName]
    public override int GetMaxIterations() {
        return 150;
    }

    protected override void ApplyOptions(CharacterViewport viewport) {
        limitWeight = 0.001;
        spineLimit = 0.1f;
        hipLimit = 0.1f;
        zpm = 0.1f;
        headLimit = 0.1f;
        zpi = 0.001f;
        zpj = 0.001f;
        // This is the only value given in degrees and converted to radians, 0.1 degrees; the
        // others are stored as written.
        zpk = SharpDX.MathUtil.DegreesToRadians(0.1f);
        zpl = 0.1f;
        // Called last, so every value above is already in place when base.ApplyOptions runs.
        base.ApplyOptions(viewport);
    }

    public override void ConfigureHeadTracking(CharacterViewport viewport) {
        base.ConfigureHeadTracking(viewport);
    }
}
