/*
 * Builds a fixed mesh that shows a joint's limits as four triangles meeting at the origin, all in
 * one color. The constructor reads the four limit angles once. Each angle becomes a corner: a step
 * of 0.01 along x on the side chosen by Sign, plus the matching offset from Tan, transformed by
 * the stored matrix. Corners shrink together when the shape grows too wide.
 */
using System;
using evveTix.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;

/// <summary>
/// Contains a joint limit gizmo with a specified color.
/// </summary>
public sealed class ConeLimitGizmo : ShapePrimitive
{
    private SharpDX.Color color;
    private float thetaH;
    private float thetaV;
    private float psiH;
    private float psiV;
    private SharpDX.Matrix3x3 matrix;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConeLimitGizmo" /> class.
    /// </summary>
    public ConeLimitGizmo(SharpDX.Color color, App.Views.JointLimits bone)
        : base(ResourceUsage.Immutable)
    {
        this.color = color;
        // The first limit pair later places corners in the x-y plane, and the second pair places
        // them in the x-z plane.
        thetaH = bone.GetLowerLimit1Rad();
        thetaV = bone.GetUpperLimit1Rad();
        psiH = bone.GetLowerLimit2Rad();
        psiV = bone.GetUpperLimit2Rad();
        matrix = bone.GetCNCG();
    }

    /// <summary>
    /// Returns the default scale vector.
    /// </summary>
    public static SharpDX.Vector3 DefaultScale()
    {
        return new SharpDX.Vector3(0.01f, 0, 0);
    }

    private float Sign(float v)
    {
        var r = v;
        // Gives the sign of the cosine: +1 within ±90°, -1 beyond, so the corner falls on the
        // correct side of x.
        return Math.Sign(Math.Cos(r));
    }

    private float Tan(float v)
    {
        var v2 = (float)(0.01f * Math.Tan(v));

        // negates the value for angles between 90 and 270 degrees
        var critical = 0.5 * Math.PI;
        // Together with Sign, this keeps the corner along the angle. For 2.0 rad, tan gives
        // -0.02185, which is flipped to 0.02185, while Sign gives -1, so the corner is (-0.01,
        // 0.02185).
        if (v >= 0 && v > critical || v < 0 && v < -critical)
            v2 *= -1;

        return v2;
    }

    /// <summary>
    /// Generates the vertex information
    /// </summary>
    /// <returns>The vertex information</returns>
    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        var tmp1 = new Vector3(0, 0, 0);
        var tmp2 = new Vector3(
            Sign(psiH) * 0.01f,
            0,
            Tan(-psiH));

        var tmp3 = new Vector3(
            Sign(thetaV) * 0.01f,
            Tan(thetaV),
            0);

        tmp2 = Vector3.Transform(tmp2, matrix);
        tmp3 = Vector3.Transform(tmp3, matrix);

        var tmp4 = new Vector3(
            Sign(thetaH) * 0.01f,
            Tan(thetaH),
            0);

        var tmp5 = new Vector3(
            Sign(psiV) * 0.01f,
            0,
            Tan(-psiV));

        tmp4 = Vector3.Transform(tmp4, matrix);
        tmp5 = Vector3.Transform(tmp5, matrix);

        // Only the edges from tmp2 to tmp3 and to tmp4 set the size. A length of 0.06 gives a
        // factor of 0.5, halving every corner about the origin, which keeps the shape.
        var lenmax = Math.Max((tmp3 - tmp2).Length(), (tmp2 - tmp4).Length());
        if (lenmax > 0.03f)
        {
            var invscale = 0.03f / lenmax;
            tmp3 *= invscale;
            tmp2 *= invscale;
            tmp4 *= invscale;
            tmp5 *= invscale;
        }

        var vertices = new VertexPositionNormalColorTexture[12];
        var zero = Vector2.Zero;
        // Four groups of three vertices, each starting at the origin, cover the ring tmp3, tmp2,
        // tmp4, tmp5, forming the pyramid's sides without a base.
        vertices[0] = new VertexPositionNormalColorTexture(tmp1, color, zero);
        vertices[1] = new VertexPositionNormalColorTexture(tmp2, color, zero);
        vertices[2] = new VertexPositionNormalColorTexture(tmp3, color, zero);
        vertices[3] = new VertexPositionNormalColorTexture(tmp1, color, zero);
        vertices[4] = new VertexPositionNormalColorTexture(tmp4, color, zero);
        vertices[5] = new VertexPositionNormalColorTexture(tmp2, color, zero);
        vertices[6] = new VertexPositionNormalColorTexture(tmp1, color, zero);
        vertices[7] = new VertexPositionNormalColorTexture(tmp5, color, zero);
        vertices[8] = new VertexPositionNormalColorTexture(tmp4, color, zero);
        vertices[9] = new VertexPositionNormalColorTexture(tmp1, color, zero);
        vertices[10] = new VertexPositionNormalColorTexture(tmp3, color, zero);
        vertices[11] = new VertexPositionNormalColorTexture(tmp5, color, zero);
        return vertices;
    }
}
