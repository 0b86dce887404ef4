/*
 * Renders a gizmo made of a body host and a rotation-dragger marker, placed from optional
 * delegates that supply a position and an orientation. Prepare and Render both recompute the
 * transforms, the body is prepared only while selected, and Render draws only the marker. Create
 * builds the gizmo and applies scene defaults, which also set the base colors; TryHighlight resets
 * those colors and tints the marker orange when it is the item given.
 */
using System;
using SharpDX;

internal sealed class TransformGizmo3 : RenderableBase
{
    private readonly ChildComponentHost mBody;
    private readonly RotationDragger mMarker;
    private Func<Vector3> mPositionSource;
    private Func<Quaternion> mRotationSource;
    private bool mSelected;
    private bool mVisible = true;
    /// <summary>
    /// Body size; the body is scaled by half of it, so the default gives 1 by 0.05 by 10.
    /// </summary>
    private Vector3 mScale = new Vector3(2f, 0.1f, 20f);
    /// <summary>
    /// Marker size, applied before the marker's quarter turn about Z.
    /// </summary>
    private Vector3 mMarkerScale = new Vector3(0.1f, 0.75f, 0.75f);

    /// <summary>
    /// Protected, so instances come from Create, which also applies defaults and colors.
    /// </summary>
    protected TransformGizmo3(Scene2 scene)
    {
        mBody = new ChildComponentHost { Visible = false, UseLighting = false };
        mMarker = new RotationDragger(scene);
    }

    public bool IsVisible() => mVisible;

    public void SetVisible(bool value) => mVisible = value;

    public Vector3 GetScale() => mScale;

    public void SetScale(Vector3 value) => mScale = value;

    public Func<Vector3> GetPositionSource() => mPositionSource;

    public void SetPositionSource(Func<Vector3> value) => mPositionSource = value;

    public Func<Quaternion> GetRotationSource() => mRotationSource;

    public void SetRotationSource(Func<Quaternion> value) => mRotationSource = value;

    public RotationDragger GetMarker() => mMarker;

    public Vector3 GetMarkerScale() => mMarkerScale;

    public void SetMarkerScale(Vector3 value) => mMarkerScale = value;

    public static TransformGizmo3 Create(Scene2 scene)
    {
        TransformGizmo3 c = new TransformGizmo3(scene);

        c.ApplyDefaults(scene);

        return c;
    }

    public bool IsSelected() => mSelected;

    public void SetSelected(bool value)
    {
        mSelected = value;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        mBody.ApplyDefaults(scene);
        GetMarker().ApplyDefaults(scene);
        ApplyColors();
    }

    protected override void ReleaseResources()
    {
        mMarker.Dispose();
        mBody.Dispose();
        base.ReleaseResources();
    }

    public void ApplyColors()
    {
        mBody.Tint = Color.DarkGray;
        GetMarker().Tint = Color.DarkGreen;
    }

    /// <summary>
    /// Translation replaces the world matrix, then rotation is multiplied before it, so rotation is
    /// applied in local space at the position. With no position source, the previous translation is
    /// kept.
    /// </summary>
    protected void UpdateTransforms()
    {
        if (GetPositionSource() != null)
        {
            Vector3 position = GetPositionSource()();
            // Raised by 0.01 on Y before becoming the translation.
            position.Y += 0.01f;
            SetWorldMatrix(Matrix.Translation(position));
        }

        if (GetRotationSource() != null)
        {
            Quaternion rotation = GetRotationSource()();
            SetWorldMatrix(Matrix.RotationQuaternion(rotation) * Matrix.Translation(GetWorldMatrix().TranslationVector));
        }

        mBody.SetWorldMatrix(Matrix.Scaling(0.5f * GetScale()) * GetWorldMatrix());
        // 1.5707964 is a quarter turn; scaling comes first so the marker is sized along its own
        // axes before being turned and placed by the world matrix.
        GetMarker().SetWorldMatrix(Matrix.Scaling(GetMarkerScale()) * Matrix.RotationZ(1.5707964f) * GetWorldMatrix());
    }

    public override void Prepare(Scene2 scene)
    {
        // When hidden, neither the transforms nor the children are updated.
        if (!IsVisible())
            return;

        UpdateTransforms();
        if (IsSelected())
            mBody.Prepare(scene);

        GetMarker().Prepare(scene);
    }

    public override void Render(Scene2 scene)
    {
        if (!IsVisible())
            return;

        UpdateTransforms();
        GetMarker().Render(scene);
    }

    /// <summary>
    /// Reference comparison with the marker; on a match all colors are reset and then the marker is
    /// tinted, while any other item leaves colors unchanged.
    /// </summary>
    public bool TryHighlight(RenderableBase item)
    {
        if (item == GetMarker())
        {
            ApplyColors();
            GetMarker().Tint = ColorPalettes.OrangeAccent;
            return true;
        }
        return false;
    }
}
