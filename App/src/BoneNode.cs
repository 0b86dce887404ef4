using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using cytaRia;

internal sealed class BoneNode : INotifyPropertyChanged {
    private readonly string _name;
    public readonly Vector Position;
    public readonly BoneNode Parent;
    private BoneNode[] _childItems;
    public readonly Geometry ConnectorGeometry;
    public readonly Geometry BodyGeometry;
    public readonly Geometry ChildrenGeometry;
    private Rect bounds;
    public event PropertyChangedEventHandler PropertyChanged;
    private bool _highlighted;

    /// <summary>
    /// Parent must already be built, because the connector is computed from its position. A root
    /// node has no connector.
    /// </summary>
    public BoneNode(string name, Vector point, BoneNode parent, params Vector[] points) {
        _name = name;
        Parent = parent;
        this.Position = point;
        if (parent != null) {
            ConnectorGeometry = GeometryConnector();
        }
        BodyGeometry = GeometryJoint();
        ChildrenGeometry = GeometryCluster(points);
        bounds = BodyGeometry.Bounds;
        if (ChildrenGeometry != null) {
            bounds.Union(ChildrenGeometry.Bounds);
        }
        // The 25-unit margin makes the hit box bigger than the shapes, so the cheap bounds test
        // can screen points before the exact geometry test.
        bounds.Inflate(25, 25);
    }

    public string BoneName {
        get { return _name; }
    }

    public int NestingLevel {
        get { return Parent == null ? 0 : Parent.NestingLevel + 1; }
    }

    public bool IsHighlighted {
        get { return _highlighted; }
        set {
            if (value != _highlighted) {
                _highlighted = value;
                DelegateHelper.RaiseEvent(this, PropertyChanged, ResourceStrings4.GetString(-194527976));
            }
        }
    }

    public void SetChildItems(IEnumerable<BoneNode> childItems) {
        // Only nodes whose Parent is this node are kept. The bounds then grow to cover each
        // child's connector, which reaches back to this joint.
        _childItems = childItems.Where(n => n.Parent == this).ToArray();
        foreach (Geometry geometry in BoneGeometries) {
            Rect bbox = Rect.Inflate(geometry.Bounds, 25, 25);
            bounds.Union(bbox);
        }
    }

    public IReadOnlyCollection<BoneNode> ChildItems { get { return _childItems; } }
    /// <summary>
    /// ChildItems returns null until SetChildItems has been called.
    /// </summary>
    public bool HasChildren { get { return _childItems != null && _childItems.Length != 0; } }
    public IEnumerable<Geometry> BoneGeometries {
        get { return HasChildren ? ChildItems.Select(a => a.ConnectorGeometry) : Enumerable.Empty<Geometry>(); }
    }

    public bool HitTestBounds(Point point) {
        return bounds.Contains(point);
    }

    public bool HitTestGeometry(Point point) {
        if (BodyGeometry.FillContains(point))
            return true;
        return BoneGeometries.Any(b => b.FillContains(point));
    }

    public bool HitTestChildrenGeometry(Point apex2DPoint) {
        if (ChildrenGeometry != null) {
            return ChildrenGeometry.FillContains(apex2DPoint);
        }
        else {
            return false;
        }
    }

    public evveTix.CharacterAnimation.Bone3D FindBone(evveTix.CharacterAnimation.Character3D character) {
        return character[this.BoneName];
    }

    /// <summary>
    /// Builds a tapered quad: 3.75 units half-width near this joint, pulled back 22.5 units along
    /// the bone, widening to 18.75 near the parent and pushed 18.75 units toward the child.
    /// Coincident positions would normalize to NaN.
    /// </summary>
    private Geometry GeometryConnector() {
        Vector unitVector = Position - Parent.Position;
        unitVector.Normalize();
        Vector normal = new Vector(unitVector.Y, -unitVector.X);
        StreamGeometry bone = new StreamGeometry();
        using (StreamGeometryContext g = bone.Open()) {
            g.BeginFigure((Point)(Position + (7.5 / 2) * normal - (7.5 * 3) * unitVector), true, true);
            g.LineTo((Point)(Parent.Position + (7.5 * 2.5) * normal + (7.5 * 2.5) * unitVector), true, true);
            g.LineTo((Point)(Parent.Position - (7.5 * 2.5) * normal + (7.5 * 2.5) * unitVector), true, true);
            g.LineTo((Point)(Position - (7.5 / 2) * normal - (7.5 * 3) * unitVector), true, true);
        }
        bone.Freeze();
        return bone;
    }

    private Geometry GeometryJoint() {
        var circle = new EllipseGeometry();
        circle.Center = (Point)Position;
        circle.RadiusX = 25;
        circle.RadiusY = 25;
        circle.Freeze();
        return circle;
    }

    private Geometry GeometryCluster(Vector[] cluster) {
        if (cluster == null || cluster.Length == 0) {
            return null;
        }
        StreamGeometry hullGeometry = new StreamGeometry();
        using (StreamGeometryContext context = hullGeometry.Open()) {
            context.BeginFigure((Point)cluster[0], true, true);
            foreach (Vector point in cluster.Skip(1)) {
                // The hull edges are not stroked, so the shape only serves fill hit tests and is
                // closed back to the first point.
                context.LineTo((Point)point, false, true);
            }
        }
        hullGeometry.Freeze();
        return hullGeometry;
    }
}
