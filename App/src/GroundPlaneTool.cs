using System;
using SharpDX;

/// <summary>
/// The scene view's floor-adjust tool (AnimationMode.FloorAdjust, the session's coordinate-system
/// move): a left-button drag moves the floor along itself by the distance the point under the mouse
/// travels on the plane y = 0, reported step by step through the scene's PoseChanged.
/// </summary>
internal sealed class GroundPlaneTool : SceneBoundBehavior
{
    private Vector3? lastPoint;

    protected override void OnDocumentChanged()
    {
    }

    public override void Detach()
    {
        lastPoint = null;
        base.Detach();
    }

    public override bool CanAcceptItem(OverlayRules rules)
    {
        if (!rules.CanActivate())
        {
            return false;
        }
        lastPoint = PointOnFloor(rules.GetOffset());
        return true;
    }

    public override void RemoveItem(OverlayRules rules)
    {
        Vector3? point = lastPoint.HasValue ? PointOnFloor(rules.GetOffset()) : null;
        if (point.HasValue)
        {
            GetScene().RaisePoseChanged(point.Value - lastPoint.Value, Quaternion.Identity);
            lastPoint = point;
        }
    }

    public override void AddItem(OverlayRules rules)
    {
        lastPoint = null;
    }

    public override bool CanRemoveItem(OverlayRules rules)
    {
        return false;
    }

    public override bool HandleMouseWheel(OverlayRules rules)
    {
        return false;
    }

    private Vector3? PointOnFloor(Vector2 position)
    {
        Vector3 near = GetScene().Unproject(new Vector3(position, 0f));
        Vector3 far = GetScene().Unproject(new Vector3(position, 1f));
        // A ray parallel to the floor meets it nowhere.
        if (Math.Abs(far.Y - near.Y) < 1e-6f)
        {
            return null;
        }
        return near + (far - near) * (-near.Y / (far.Y - near.Y));
    }
}
