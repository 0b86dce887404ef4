using System;
using evveTix.CharacterAnimation;
using SharpDX;

#pragma warning disable ALL

/// <summary>
/// Describes a pair of bones, a parent and its child.
/// </summary>
public sealed class ShinTracker
{
  /// <summary>
  /// Must match the four entries that ApplyValues reads from the vector.
  /// </summary>
  public readonly int ValueCount = 4;

  /// <summary>
  /// The parent bone.
  /// </summary>
  public readonly Bone3D ParentBone;

  /// <summary>
  /// The child bone.
  /// </summary>
  public readonly Bone3D ChildBone;

  private readonly Vector3 bindBinormal;

  /// <summary>
  /// Angle between the two bone directions below which no twist is applied, in radians.
  /// </summary>
  public static readonly float MinAngle = MathUtil.DegreesToRadians(20);

  private float twistAngle;

  private Character3D character;

  private BoneTransform parentTransform;
  private BoneTransform childTransform;

  private readonly float height;
  
  public ShinTracker(Bone3D child, float height)
  {
    this.ChildBone = child;
    this.ParentBone = child.Parent;
    this.height = height;
    this.character = child.Character;

    parentTransform = new BoneTransform(ParentBone, height);
    childTransform = new BoneTransform(child, height);
    
    // Normal of the plane holding the parent's bind direction and the Z axis. If the bind
    // direction lies along Z, the cross product is zero and stays zero after normalizing.
    bindBinormal = Vector3.Cross(parentTransform.GetBindVectorC(), -Vector3.UnitZ);
    bindBinormal.Normalize();
  }

  /// <summary>
  /// Updates the twist angle from the given pose.
  /// </summary>
  public void UpdateAngle(Pose3D pose)
  {
    parentTransform.ApplyPose(pose);
    childTransform.ApplyPose(pose);

    Vector3 currentAxis = parentTransform.GetDirectionAt(0f, 0f);
    Vector3 objectiveAxis = childTransform.GetDirectionAt(0f, 0f);
    
    // Near-parallel axes give a short, unstable cross product and no clear bend plane, so below 20
    // degrees the twist is reset to zero.
    if (Math.Abs(VectorAngles.AngleBetween(objectiveAxis, currentAxis)) < MinAngle)
    {
      twistAngle = 0;
      return;
    }

    // Used to express the axes in the frame in which the parent bone is oriented.
    Quaternion wristConjugate = Quaternion.Invert(ParentBone.Parent.GetAbsoluteRotation(pose));

    Vector3 currentBinormal =
       Vector3.Cross(currentAxis, objectiveAxis);
    currentBinormal.Normalize();

    Vector3 localForward = Vector3.Transform(currentAxis, wristConjugate);

    // Carries the bind binormal through the parent's bend alone, giving where the binormal would
    // point with no twist.
    Quaternion forearmCorrectBendQuat = VectorAngles.RotationFromVectors(parentTransform.GetBindVectorC(), localForward);

    Vector3 forearmObjectiveBinormal = Vector3.Transform(bindBinormal, forearmCorrectBendQuat);

    Vector3 handObjectiveBinormal = Vector3.Transform(currentBinormal, wristConjugate);

    // The twist is the signed angle, about the forearm axis, from the untwisted binormal to the
    // actual bend-plane normal.
    twistAngle = VectorAngles.SignedAngleAroundAxis(forearmObjectiveBinormal, handObjectiveBinormal, localForward);
  }
  
  /// <summary>
  /// Pose the bones.
  /// </summary>
  public void ApplyValues(double[] vector, ref int position, Pose3D pose)
  {
    // Consumes four entries in order, parent x and y, then child x and y. Position ends four
    // entries further on.
    float z0 = (float)vector[position++];
    float alpha = (float)vector[position++];
    float alphaCorrect = (float)vector[position++];
    float sin = (float)vector[position++];

    ApplyValues(pose, z0, alpha, alphaCorrect, sin);
  }

  /// <summary>
  /// Pose the bones.
  /// </summary>
  public void ApplyValues(Pose3D pose, float forearmX, float forearmY, float handX, float handY)
  {
    Vector3 forearmAxis = parentTransform.GetDirectionAt(forearmX, forearmY);
    Vector3 handAxis = childTransform.GetDirectionAt(handX, handY);

    ApplyAxes(pose, forearmAxis, handAxis);
  }

  /// <summary>
  /// Pose the bones.
  /// </summary>
  private void ApplyAxes(Pose3D pose, Vector3 forearmAxis, Vector3 handAxis)
  {
    // The parent is posed first because the child is oriented in the parent's new absolute
    // rotation.
    this.OrientParent(pose, forearmAxis);
    Quaternion forearmRot = ParentBone.GetAbsoluteRotation(pose);
    OrientChild(pose, forearmRot, handAxis);
  }

  /// <summary>
  /// Pose the first bone.
  /// </summary>
  private void OrientParent(Pose3D pose, Vector3 objectiveAxis)
  {
    Quaternion invParentRot = Quaternion.Invert(ParentBone.Parent.GetAbsoluteRotation(pose));

    // Transform the objective axis into bone parent space.
    Vector3 parentSpaceAxis =
       Vector3.Transform(objectiveAxis, invParentRot);

    // Update the rotation that aligns the primary axis.
    Quaternion primaryAxisTwist = VectorAngles.RotationFromVectors(parentTransform.GetBindVectorC(), parentSpaceAxis);

    // Create a rotation about the primary axis to twist the bone.
    Quaternion boneAxisTwist =
       Quaternion.RotationAxis(parentSpaceAxis, 0.5f * twistAngle);
    // Each bone takes half the twist, so together they add up to the whole. For example, a twist
    // of 40 degrees gives 20 degrees per bone.
    boneAxisTwist.Normalize();

    Quaternion result = boneAxisTwist * primaryAxisTwist * parentTransform.GetBindRotation();

    pose.Rotations[ParentBone.GetDepth()] = result;
  }

  /// <summary>
  /// Pose the second bone.
  /// </summary>
  private void OrientChild(Pose3D pose, Quaternion preceding, Vector3 objectiveAxis)
  {
    // Transform the objective axis into the preceding coordinate space.
    Quaternion invParentRot = Quaternion.Invert(preceding);
    Vector3 parentSpaceAxis = Vector3.Transform(objectiveAxis, invParentRot);

    // Update the rotation that aligns the primary axis.
    Quaternion primaryAxisTwist = VectorAngles.RotationFromVectors(childTransform.GetBindVectorC(), parentSpaceAxis);

    // Create a rotation about the primary axis to twist the bone.
    Quaternion boneAxisTwist =
       Quaternion.RotationAxis(parentSpaceAxis, 0.5f * twistAngle);
    // The second half of the twist. Together with the parent's half, it makes up the full twist
    // angle.
    boneAxisTwist.Normalize();

    Quaternion result = boneAxisTwist * primaryAxisTwist * childTransform.GetBindRotation();

    pose.Rotations[ChildBone.GetDepth()] = result;
  }

  public BoneTransform GetParentFrame() => parentTransform;

  public BoneTransform GetChildFrame() => childTransform;

  public Vector3 GetBendAxis() => bindBinormal;
}
