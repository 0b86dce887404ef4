using System;
using System.Linq;

public sealed class BoneTransform : BoneAxisFrame
{
    #region PRIVATE MEMBERS

    /// <summary>
    /// The alternate rest pose
    /// </summary>
    private SharpDX.Quaternion _alternateRestPose;

    /// <summary>
    /// The rest offset from parent
    /// </summary>
    private SharpDX.Vector3 _restOffsetFromParent;

    /// <summary>
    /// The absolute alternate rest pose
    /// </summary>
    private SharpDX.Quaternion _absoluteAlternateRestPose;

    /// <summary>
    /// The absolute rest offset from parent
    /// </summary>
    private SharpDX.Vector3 _absoluteNeutralOffsetFromParent;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BoneTransform"/> class.
    /// </summary>
    /// <param name="bone3d">The bone3d.</param>
    /// <param name="height">The height.</param>
    public BoneTransform(evveTix.CharacterAnimation.Bone3D bone3d, float height)
        : base(bone3d, height)
    {
        SetRestOffsetFromParent(bone3d.Joint.GetAxis());

        _restOffsetFromParent.Normalize();

        SetAlternateRestPose(VectorAngles.RotationBetweenVectors(restDirection, GetRestDirection()));

        _alternateRestPose.Normalize();

        ApplyPose(character.TPose);
    }

    #region Public Methods

    /// <summary>
    /// Gets the alternate rest pose.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Quaternion GetRestRotation()
    {
        return _alternateRestPose;
    }

    /// <summary>
    /// Sets the alternate rest pose.
    /// </summary>
    /// <param name="value">The value.</param>
    void SetAlternateRestPose(SharpDX.Quaternion value)
    {
        _alternateRestPose = value;
    }

    /// <summary>
    /// Gets the rest offset from parent.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Vector3 GetRestDirection()
    {
        return _restOffsetFromParent;
    }

    /// <summary>
    /// Sets the rest offset from parent.
    /// </summary>
    /// <param name="value">The value.</param>
    void SetRestOffsetFromParent(SharpDX.Vector3 value)
    {
        _restOffsetFromParent = value;
    }

    /// <summary>
    /// Gets the absolute alternate rest pose.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Quaternion GetParentRotation()
    {
        return _absoluteAlternateRestPose;
    }

    /// <summary>
    /// Gets the absolute rest offset from parent.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Vector3 GetWorldDirection()
    {
        return _absoluteNeutralOffsetFromParent;
    }

    /// <summary>
    /// Gets the current side axis.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Vector3 GetBindVectorA()
    {
        return currentSideAxis;
    }

    /// <summary>
    /// Gets the current normal axis.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Vector3 GetBindVectorB()
    {
        return currentNormalAxis;
    }

    /// <summary>
    /// Gets the world direction.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Vector3 GetBindVectorC()
    {
        return worldDirection;
    }

    /// <summary>
    /// Gets the rest rotation.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Quaternion GetBindRotation()
    {
        return restRotation;
    }
    #endregion

    /// <summary>
    /// Updates the dynamic calculations.
    /// </summary>
    public override void ApplyPose(evveTix.CharacterAnimation.Pose3D pose)
    {
        base.ApplyPose(pose);

        if (Bone().Parent != null)
        {
            _absoluteAlternateRestPose = Bone().Parent.GetAbsoluteRotation(pose);
        }
        else
        {
            _absoluteAlternateRestPose = SharpDX.Quaternion.Identity;
        }

        _absoluteNeutralOffsetFromParent = SharpDX.Vector3.Transform(restDirection, _absoluteAlternateRestPose * currentRotation);

        _absoluteNeutralOffsetFromParent.Normalize();
    }

    /// <summary>
    /// Gets the rotated direction.
    /// </summary>
    /// <param name="scale">The scale.</param>
    /// <param name="factor">The factor.</param>
    /// <returns></returns>
    public SharpDX.Vector3 GetDirectionAt(float scale, float factor)
    {
        var v = SharpDX.Vector3.Transform(ComputeDirection(scale, factor), _absoluteAlternateRestPose);

        v.Normalize();

        return v;
    }
}
