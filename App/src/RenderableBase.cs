using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;

/// <summary>
/// Defines a renderable scene object.
/// </summary>
public abstract class RenderableBase : IDisposable
{
    /// <summary>
    /// Set by ApplyDefaults and cleared by ReleaseResources; nothing shown reads it.
    /// </summary>
    private bool initialized_field;

    /// <summary>
    /// The world matrix.
    /// </summary>
    private Matrix model_field;

    /// <summary>
    /// The rasterizer state.
    /// </summary>
    public RasterizerState RasterizerState;

    /// <summary>
    /// The opacity.
    /// </summary>
    private float opacity_field = 1;

    /// <summary>
    /// A value indicating whether <see cref="Dispose"/> has been called.
    /// </summary>
    private bool disposed_field;

    /// <summary>
    /// The base color.
    /// </summary>
    public Color Tint = Color.White;

    /// <summary>
    /// A value indicating whether this object is visible.
    /// </summary>
    public bool Visible = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="RenderableBase"/> class.
    /// </summary>
    public RenderableBase()
    {
        // A new object starts at the origin with no rotation or scale.
        this.SetWorldMatrix(Matrix.Identity);
    }

    /// <summary>
    /// Renders this object.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    public abstract void Render(Scene2 budScene);

    /// <summary>
    /// Prepares this object for rendering.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    public abstract void Prepare(Scene2 budScene);

    /// <summary>
    /// Gets the world matrix.
    /// </summary>
    /// <returns>The world matrix.</returns>
    public Matrix GetWorldMatrix()
    {
        return this.model_field;
    }

    /// <summary>
    /// Sets the world matrix.
    /// </summary>
    /// <param name="budModel">The world matrix.</param>
    public void SetWorldMatrix(Matrix budModel)
    {
        this.model_field = budModel;
    }

    /// <summary>
    /// Gets the opacity.
    /// </summary>
    /// <returns>The opacity.</returns>
    public virtual float GetOpacity()
    {
        return this.opacity_field;
    }

    /// <summary>
    /// Sets the opacity.
    /// </summary>
    /// <param name="budOpacity">The opacity.</param>
    public virtual void SetOpacity(float budOpacity)
    {
        this.opacity_field = budOpacity;
    }

    /// <summary>
    /// Applies the default render states.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    public virtual void ApplyDefaults(Scene2 budScene)
    {
        // Culling is switched off so faces are drawn from both sides.
        this.RasterizerState = budScene.GraphicsDevice.RasterizerStates.CullNone;
        this.initialized_field = true;
    }

    /// <summary>
    /// Renders this object using a specified color.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    /// <param name="budColor">The color.</param>
    public virtual void Render(Scene2 budScene, Vector4 budColor)
    {
    }

    /// <summary>
    /// Gets a value indicating whether this object supports picking.
    /// </summary>
    /// <returns>A value indicating whether this object supports picking.</returns>
    public virtual bool SupportsPicking()
    {
        return false;
    }

    /// <summary>
    /// Applies a specified color source.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    /// <param name="budProvider">The color provider.</param>
    /// <exception cref="System.NotSupportedException">
    /// Thrown in the base implementation.
    /// </exception>
    public virtual void ApplyColorSource(Scene2 budScene, Func<Color> budProvider)
    {
        // Subclasses that accept a color source must override this; the base always throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Gets the normalized direction from the light to this object.
    /// </summary>
    /// <param name="budScene">The scene.</param>
    /// <returns>The direction from the light.</returns>
    public virtual Vector3 GetLightDirection(Scene2 budScene)
    {
        var budModel = this.GetWorldMatrix();
        // Only the translation of the world matrix counts; rotation and scale are ignored.
        Vector3 budPositionRelative = budModel.TranslationVector - budScene.Light.Position;
        // When the object sits exactly at the light the vector is zero and normalizing gives no
        // usable direction.
        budPositionRelative.Normalize();
        return budPositionRelative;
    }

    /// <summary>
    /// Gets a value indicating whether <see cref="Dispose"/> has been called.
    /// </summary>
    /// <returns>A value indicating whether <see cref="Dispose"/> has been called.</returns>
    public bool IsDisposed()
    {
        return this.disposed_field;
    }

    /// <summary>
    /// Sets a value indicating whether <see cref="Dispose"/> has been called.
    /// </summary>
    /// <param name="budDisposed">If <c>true</c> then <see cref="Dispose"/> has been called.</param>
    private void SetDisposed(bool budDisposed)
    {
        this.disposed_field = budDisposed;
    }

    /// <summary>
    /// Releases the contained resources.
    /// </summary>
    public void Dispose()
    {
        // The flag makes repeated Dispose calls release resources only once.
        if (!this.IsDisposed())
        {
            this.ReleaseResources();
            // The flag is set after release, so if ReleaseResources throws, a later Dispose tries
            // again.
            this.SetDisposed(true);
        }
    }

    /// <summary>
    /// Releases the contained resources.
    /// </summary>
    protected virtual void ReleaseResources()
    {
        // Overrides should call this base so the object is marked uninitialized.
        this.initialized_field = false;
    }
}
