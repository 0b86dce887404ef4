/// <summary>
/// Draws a rectangle around the character's spine, rebuilt in each Prepare call; Render draws
/// nothing. ApplyDefaults must run first, since it creates the outline sprite that Prepare uses and
/// ReleaseResources disposes. When ShowOverlay is set, Prepare places the sprite with a projection
/// built from the marker size. It then gets the spine box for the current pose as seen by the
/// scene's default camera, passes it on with the camera resolution, and changes the red tint set in
/// ApplyDefaults to blue.
/// </summary>
public sealed class BoundingRectVisualizer : RenderableBase {
    private evveTix.CharacterAnimation.Character3D character;
    private OutlineSprite outline;
    private FloatRectangle bounds;
    public bool ShowOverlay;
    private float markerSize;
    public BoundingRectVisualizer(evveTix.CharacterAnimation.Character3D character) {
        this.character = character;
        SetMarkerSize(5f);
    }
    public float GetMarkerSize() {
        return markerSize;
    }
    public void SetMarkerSize(float size) {
        markerSize = size;
    }
    public override void ApplyDefaults(Scene2 scene) {
        base.ApplyDefaults(scene);
        outline = new OutlineSprite();
        outline.ApplyDefaults(scene);
        outline.Tint = SharpDX.Color.Red;
    }
    protected override void ReleaseResources() {
        if (outline != null) {
            outline.Dispose();
        }
        base.ReleaseResources();
    }
    public override void Render(Scene2 scene) {
    }
    public override void Prepare(Scene2 scene) {
        if (ShowOverlay) {
            outline.SetWorldMatrix(DepthColorRenderer.ComputeProjection(scene, GetMarkerSize()));
            evveTix.Optics.Camera camera = scene.DefaultCamera;
            bounds = ComputeSpineBounds.ComputeSpineBox(character, character.CurrentPose, camera);
            outline.SetBounds(bounds, camera.ResolutionWidth, camera.ResolutionHeight);
            outline.Tint = SharpDX.Color.Blue;
            outline.Prepare(scene);
        }
    }
}
