using SharpDX;
using System;
using Vector3 = SharpDX.Vector3;

/// <summary>
/// Базис плоскости: начало, две оси в плоскости и нормаль.
/// </summary>
internal struct PlaneBasis
{
    public readonly Vector3 Origin;

    public readonly Vector3 AxisU;
    private readonly float _axlen_inv;

    public readonly Vector3 AxisV;
    private readonly float _aylen_inv;

    /// <summary>
    /// Нормаль к плоскости.
    /// </summary>
    public readonly Vector3 Normal;

    /// <summary>
    /// A zero-length axis makes its inverse length infinite, so projections along it become NaN or
    /// infinity.
    /// </summary>
    private PlaneBasis(Vector3 origin, Vector3 ax, Vector3 ay, Vector3 n)
    {
        Origin = origin;

        AxisU = ax;
        _axlen_inv = 1.0f / ax.Length();

        AxisV = ay;
        _aylen_inv = 1.0f / ay.Length();

        Normal = n;
    }

    /// <summary>
    /// Описывает точку в координатах относительно плоскости. Выходная X - координата на прямой, 
    /// описанной AxisU. Y - координата на прямой, описанной AxisV. Координата 
    /// на прямой Normal не учитывается. 
    /// </summary>
    /// <param name="position">Описываемая точка</param>
    public Vector2 ToPlaneCoords(Vector3 position)
    {
        var v = position - Origin;
        return ProjectToPlane(v);
    }

    /// <summary>
    /// Takes an offset from Origin rather than a point. The normal component is removed first,
    /// which assumes Normal has unit length.
    /// </summary>
    public Vector2 ProjectToPlane(Vector3 delta_origin)
    {
        /// тут уже идет проекция - благо, нормаль единичная!
        var v = delta_origin - Normal * Vector3.Dot(Normal, delta_origin);

        // Dividing by the axis length gives the scalar projection. The axes from FromPlane are
        // already unit length, so here the factor is 1.
        var c = Vector3.Dot(AxisU, v) * _axlen_inv;
        var d = Vector3.Dot(AxisV, v) * _aylen_inv;

        return new Vector2(c, d);
    }

    /// <summary>
    /// Обратная ToPlaneCoords()
    /// </summary>
    public Vector3 ToWorldPoint(Vector2 coords)
    {
        var position = Origin + FromPlaneCoords(coords);
        return position;
    }

    /// <summary>
    /// Returns an offset only, without Origin. It inverts ProjectToPlane only when AxisU and AxisV
    /// are orthonormal.
    /// </summary>
    public Vector3 FromPlaneCoords(Vector2 coords)
    {
        var dOrigin = coords.X * AxisU + coords.Y * AxisV;
        return dOrigin;
    }

    /// <summary>
    /// Враппер для более структурированного создания.
    /// </summary>
    public static PlaneBasis FromPlane(Plane hw)
    {
        // For a plane with unit normal, N·P + D = 0 passes through -D·N, which serves as the
        // origin.
        var origin = -hw.D * hw.Normal;

        // Builds a vector that is perpendicular to the normal: (-z, -z, x+y)·(x, y, z) = 0. It is
        // zero when z = 0 and x = -y, for example a normal of (1, -1, 0), and normalizing it then
        // gives NaN.
        var ax = Vector3.Normalize(new Vector3(-hw.Normal.Z, -hw.Normal.Z, hw.Normal.X + hw.Normal.Y));
        // The cross product of the unit normal and the unit ax gives a unit vector orthogonal to
        // both, which completes a right-handed basis.
        var ay = Vector3.Cross(hw.Normal, ax);

        var f = new PlaneBasis(origin, ax, ay, hw.Normal);

        return f;
    }
}
