using SharpDX;

/// <summary>
/// The mouse state handed to scene behaviors: buttons, clicks, wheel, back-buffer position and
/// modifier keys, as SceneView2 reads them from a WPF mouse event.
/// </summary>
public sealed class OverlayRules
{
    private readonly bool left;
    private readonly bool right;
    private readonly bool middle;
    private readonly int wheelDelta;
    private readonly Vector2 position;
    private readonly bool shift;
    private readonly bool control;

    public OverlayRules(bool left, bool right, bool middle, int clickCount, int wheelDelta, Vector2 position, bool shift, bool control, bool alt)
    {
        this.left = left;
        this.right = right;
        this.middle = middle;
        this.wheelDelta = wheelDelta;
        this.position = position;
        this.shift = shift;
        this.control = control;
    }

    /// <summary>   Left button. </summary>
    public bool CanActivate() => left;

    /// <summary>   Right button. </summary>
    public bool CanDeactivate() => right;

    /// <summary>   Middle button. </summary>
    public bool CanSelect() => middle;

    /// <summary>   Middle button: a camera drag with it pans. </summary>
    public bool GetSelected() => middle;

    /// <summary>   Right button: a camera drag with it orbits or looks. </summary>
    public bool GetLocked() => right;

    /// <summary>   Shift key. </summary>
    public bool GetHovered() => shift;

    /// <summary>   Control key. </summary>
    public bool GetPressed() => control;

    /// <summary>   Wheel delta, in WPF units (120 a notch). </summary>
    public float GetHeight() => wheelDelta;

    /// <summary>   Position in back-buffer pixels. </summary>
    public Vector2 GetOffset() => position;

    /// <summary>   A button is down, so hover feedback is held back. </summary>
    public bool IsBlocked() => left || right || middle;
}
