using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Move gizmo with a center node and three axis handles that follow a position and rotation source
/// each frame.
/// </summary>
internal abstract class TransformGizmo : RenderableBase, DepthLayerMarker
{
    public Vector3 axis;

    private bool visible;

    private bool highlighted;

    private float size;

    private float thickness;

    private Func<Vector3>? positionSource;

    private Func<Quaternion>? rotationSource;

    private bool showHandles;

    protected TransformGizmo(Scene2 scene)
    {
        // The center is drawn unlit so its tint shows the same from any view angle.
        ModelNode center = new ModelNode(LookupKeys.ShaderKeys.LookupKey3);
        center.UseLighting = false;
        Center = center;
        XHandle = new ChildComponentHost();
        YHandle = new ChildComponentHost();
        ZHandle = new ChildComponentHost();
        SetVisible(true);
        SetHighlighted(true);
        SetShowHandles(true);
        SetSize(1f);
        SetThickness(1f);
    }

    public bool GetVisible()
    {
        return visible;
    }

    public void SetVisible(bool value)
    {
        visible = value;
    }

    public bool GetHighlighted()
    {
        return highlighted;
    }

    public void SetHighlighted(bool value)
    {
        highlighted = value;
    }

    public float GetSize()
    {
        return size;
    }

    public void SetSize(float value)
    {
        size = value;
    }

    public float GetThickness()
    {
        return thickness;
    }

    public void SetThickness(float value)
    {
        thickness = value;
    }

    public Func<Vector3>? GetPositionSource()
    {
        return positionSource;
    }

    public void SetPositionSource(Func<Vector3>? value)
    {
        positionSource = value;
    }

    public Func<Quaternion>? GetRotationSource()
    {
        return rotationSource;
    }

    public void SetRotationSource(Func<Quaternion>? value)
    {
        rotationSource = value;
    }

    public bool GetShowHandles()
    {
        return showHandles;
    }

    public void SetShowHandles(bool value)
    {
        showHandles = value;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        Center.ApplyDefaults(scene);
        XHandle.ApplyDefaults(scene);
        YHandle.ApplyDefaults(scene);
        ZHandle.ApplyDefaults(scene);
        ResetHandles();
    }

    protected override void ReleaseResources()
    {
        Center.Dispose();
        XHandle.Dispose();
        YHandle.Dispose();
        ZHandle.Dispose();
        base.ReleaseResources();
    }

    /// <summary>
    /// Selecting a part restores all default tints first so only one part is highlighted; the
    /// center selects all three axes.
    /// </summary>
    public virtual bool TrySelectHandle(RenderableBase renderable)
    {
        if (renderable == Center)
        {
            ResetHandles();
            Center.Tint = ColorPalettes.OrangeAccent;
            axis = Vector3.One;
            return true;
        }
        if (renderable == XHandle)
        {
            ResetHandles();
            XHandle.Tint = ColorPalettes.OrangeAccent;
            axis = Vector3.UnitX;
            return true;
        }
        if (renderable == YHandle)
        {
            ResetHandles();
            YHandle.Tint = ColorPalettes.OrangeAccent;
            axis = Vector3.UnitY;
            return true;
        }
        if (renderable == ZHandle)
        {
            ResetHandles();
            ZHandle.Tint = ColorPalettes.OrangeAccent;
            axis = Vector3.UnitZ;
            return true;
        }
        // An unrelated renderable leaves the selection and axis unchanged.
        return false;
    }

    /// <summary>
    /// Default colors are X red, Y green, Z blue; axis Vector3.One means no single-axis constraint.
    /// </summary>
    public virtual void ResetHandles()
    {
        Center.SetOpacity(0.5f);
        Center.Tint = Color.Yellow;
        XHandle.Tint = Color.Red;
        YHandle.Tint = Color.Green;
        ZHandle.Tint = Color.Blue;
        axis = Vector3.One;
    }

    /// <summary>
    /// Translation is set first and rotation is multiplied in front of it, so the gizmo rotates
    /// about its own center.
    /// </summary>
    protected virtual void UpdateTransform()
    {
        if (GetPositionSource() != null)
        {
            Vector3 vector = GetPositionSource().Invoke();
            // With no position source the previous translation is kept.
            SetWorldMatrix(Matrix.Translation(vector));
        }
        if (GetRotationSource() != null)
        {
            Quaternion quaternion = GetRotationSource().Invoke();
            SetWorldMatrix(Matrix.RotationQuaternion(quaternion) * Matrix.Translation(GetWorldMatrix().TranslationVector));
        }
        UpdateHandleTransforms(GetSize(), GetThickness());
    }

    private void UpdateHandleTransforms(float centerSize, float handleSize)
    {
        // The center is drawn at one tenth of the size; each handle at half of the thickness.
        Center.SetWorldMatrix(Matrix.Scaling(0.1f * centerSize) * GetWorldMatrix());
        XHandle.SetWorldMatrix(Matrix.Scaling(0.5f * handleSize) * GetWorldMatrix());
        // The X handle mesh is rotated a quarter turn about Z to point along Y, and a quarter turn
        // about Y the other way to point along Z.
        YHandle.SetWorldMatrix(Matrix.Scaling(0.5f * handleSize) * Matrix.RotationZ(1.5707964f) * GetWorldMatrix());
        ZHandle.SetWorldMatrix(Matrix.Scaling(0.5f * handleSize) * Matrix.RotationY(-1.5707964f) * GetWorldMatrix());
    }

    /// <summary>
    /// The center is drawn only when highlighted, and the Y handle only when handles are shown; X
    /// and Z are always drawn.
    /// </summary>
    public override void Render(Scene2 scene)
    {
        if (GetVisible())
        {
            UpdateTransform();
            if (GetHighlighted())
            {
                Center.Render(scene);
            }
            XHandle.Render(scene);
            if (GetShowHandles())
            {
                YHandle.Render(scene);
            }
            ZHandle.Render(scene);
        }
    }

    /// <summary>
    /// Prepare mirrors Render's visibility rules so only parts that will be drawn get prepared.
    /// </summary>
    public override void Prepare(Scene2 scene)
    {
        if (GetVisible())
        {
            UpdateTransform();
            if (GetHighlighted())
            {
                Center.Prepare(scene);
            }
            XHandle.Prepare(scene);
            if (GetShowHandles())
            {
                YHandle.Prepare(scene);
            }
            ZHandle.Prepare(scene);
        }
    }

    protected readonly ModelNode Center;

    protected readonly ChildComponentHost XHandle;

    protected readonly ChildComponentHost YHandle;

    protected readonly ChildComponentHost ZHandle;
}
