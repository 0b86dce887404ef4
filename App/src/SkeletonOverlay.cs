/*
 * Draws a pose as a stick skeleton. SetJointPositions supplies optional joint positions. Each
 * Prepare stretches the grid model along every bone whose two joints are valid, and places the
 * small axes model on each joint that such a bone touches. ApplyDefaults must run before Prepare
 * because it creates both models, and the grid's tint is taken from the colour at that moment.
 * Both Render overloads are empty; the models are handed to the scene in Prepare.
 */
using System;
using SharpDX;
using Color = SharpDX.Color;

public sealed class SkeletonOverlay : RenderableBase, IDisposable
{
    private brideRo.PoseModel poseModel;

    private ModelNode axes;

    private ModelNode grid;

    private Vector3?[] joints;

    /// <summary>
    /// Per-joint flags sized to JointCount, set while bones are processed and cleared within the
    /// same Prepare.
    /// </summary>
    private bool[] edgesDrawn;

    private Color color;

    public SkeletonOverlay(brideRo.PoseModel poseModel)
    {
        this.poseModel = poseModel;
        this.edgesDrawn = new bool[poseModel.JointCount];
    }

    public Color GetColor()
    {
        return this.color;
    }

    public void SetColor(Color color)
    {
        this.color = color;
    }

    public override void ApplyDefaults(Scene2 engine)
    {
        base.ApplyDefaults(engine);
        this.axes = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey1, engine);
        this.axes.Tint = Color.Green;

        this.grid = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey2, engine);
        // A later SetColor changes the stored colour but not this tint.
        this.grid.Tint = this.GetColor();
    }

    protected override void ReleaseResources()
    {
        this.axes?.Dispose();
        this.grid?.Dispose();
        base.ReleaseResources();
    }

    public void SetJointPositions(Vector3?[]
        joints)
    {
        this.joints = joints;
    }

    public override void Render(Scene2 engine)
    {
    }

    public override void Render(Scene2 engine, Vector4 clipPlane)
    {
    }

    public override void Prepare(Scene2 rendering)
    {
        // Nothing is prepared until joint positions have been given.
        if (this.joints is null)
            return;

        foreach (brideRo.PoseModel.Bone bone in this.poseModel.Bones)
        {
            if (this.AreValidJoints(bone.BegJointIndex) && this.AreValidJoints(bone.EndJointIndex))
            {
                this.grid.SetWorldMatrix(this.CreateGridMatrix(
                    this.joints[bone.BegJointIndex].Value,
                    this.joints[bone.EndJointIndex].Value));
                this.grid.Prepare(rendering);

                // Marks both ends so that the joint loop below places axes only at joints
                // belonging to a drawn bone.
                this.edgesDrawn[bone.BegJointIndex] = true;
                this.edgesDrawn[bone.EndJointIndex] = true;
            }
        }

        for (int jointIndex = 0; jointIndex < this.poseModel.JointCount; jointIndex++)
        {
            if (this.edgesDrawn[jointIndex] && this.AreValidJoints(jointIndex))
            {
                // Shrinks the axes to 0.03 of model size and moves them to the joint.
                this.axes.SetWorldMatrix(Matrix.Scaling(0.03f) * Matrix.Translation(this.joints[jointIndex].Value));
                this.axes.Prepare(rendering);
            }

            // Every joint is cleared, drawn or not, so the next Prepare starts with no marks.
            this.edgesDrawn[jointIndex] = false;
        }
    }

    /// <summary>
    /// A joint counts as valid only when it has a value and none of X, Y or Z is NaN.
    /// </summary>
    private bool AreValidJoints(int jointIndex)
    {
        if (this.joints[jointIndex] == null)
            return false;

        return !this.IsInvalidJointValue(this.joints[jointIndex].Value);
    }

    /// <summary>
    /// The half-unit Y shift comes before scaling, so it becomes len/2 along the bone. For example,
    /// joints 2 apart give len 2, a 0.01 cross-section, a rotation of Y onto v1 - v2, and a final
    /// move to v2.
    /// </summary>
    private Matrix CreateGridMatrix(Vector3 v1, Vector3 v2)
    {
        float len = Vector3.Distance(v1, v2);

        return
            Matrix.Translation(0.5f * Vector3.UnitY) *
            Matrix.Scaling(0.01f, len, 0.01f) *
            VectorAngles.RotationMatrixBetween(Vector3.UnitY, v1 - v2) *
            Matrix.Translation(v2);
    }

    private bool IsInvalidJointValue(Vector3 joint)
        => float.IsNaN(joint.X) || float.IsNaN(joint.Y) || float.IsNaN(joint.Z);
}
