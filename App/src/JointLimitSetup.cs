/*
 * A ScaledCostModel whose ApplyOptions first runs the base setup. It then calls BodyLayout.qil for
 * the left shoulder and left forearm of the character from CharacterFactory.slp, with the argument
 * triples 1,0,0 and 0,1,0 and the viewport's JointLimitsType.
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

internal sealed class JointLimitSetup : ScaledCostModel {
    protected override void ApplyOptions(CharacterViewport viewport) {
        base.ApplyOptions(viewport);
        BodyLayout.qil(CharacterFactory.slp().LShoulder, 1f, 0f, 0f, viewport.JointLimitsType);
        BodyLayout.qil(CharacterFactory.slp().LForearm, 0f, 1f, 0f, viewport.JointLimitsType);
    }
}
