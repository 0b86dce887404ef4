using System;
using SharpDX;

/// <summary>
/// The scene view's movement-direction tool (SceneView2's overlay, AnimationMode.Jump): a left-button
/// drag points the target's movement direction from its position toward the point under the mouse
/// on the horizontal plane through that position.
/// </summary>
internal sealed class GizmoBehaviour : SceneBoundBehavior
{
    private IPositionTracker target;

    private bool isDragging;

    public void SetTarget(IPositionTracker value)
    {
        target = value;
    }

    protected override void OnDocumentChanged()
    {
    }

    public override void Detach()
    {
        isDragging = false;
        base.Detach();
    }

    public override bool CanAcceptItem(OverlayRules rules)
    {
        if (target == null || !rules.CanActivate())
        {
            return false;
        }
        isDragging = true;
        PointAt(rules.GetOffset());
        return true;
    }

    public override void RemoveItem(OverlayRules rules)
    {
        if (isDragging)
        {
            PointAt(rules.GetOffset());
        }
    }

    public override void AddItem(OverlayRules rules)
    {
        isDragging = false;
    }

    public override bool CanRemoveItem(OverlayRules rules)
    {
        return false;
    }

    public override bool HandleMouseWheel(OverlayRules rules)
    {
        return false;
    }

    private void PointAt(Vector2 position)
    {
        Vector3 near = GetScene().Unproject(new Vector3(position, 0f));
        Vector3 far = GetScene().Unproject(new Vector3(position, 1f));
        // A ray parallel to the plane meets it nowhere; the direction stays as it was.
        if (Math.Abs(far.Y - near.Y) < 1e-6f)
        {
            return;
        }
        Vector3 origin = target.GetPosition();
        float t = (origin.Y - near.Y) / (far.Y - near.Y);
        target.SetTimestamp(Angle.FromDirection(near + (far - near) * t - origin));
    }
}
