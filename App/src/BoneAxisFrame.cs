using System;
using SharpDX;
using System.Linq;
using evveTix.CharacterAnimation;

// Local axis frame of a bone, used to turn swing angles into joint rotations
public class BoneAxisFrame
{
   /// The bone
   private Bone3D bone;

   /// Index of the bone's joint
   protected readonly int boneIndex;

   /// The character the bone belongs to
   protected readonly Character3D character;

   /// T pose environment of the bone 
   public readonly Vector3 restDirection;    // direction to the bone's first child
   public readonly Quaternion restRotation;
   public readonly Vector3 worldDirection;    // bone direction in global (Tpose) rotation

   protected readonly float limitDegrees = 1.0f;

   protected readonly float limitRadians;    // convert to radian

   // Parameterized environment of the bone    
   private readonly Vector3 sideAxis;  // cross of bone direction and the Z axis
   // A direction perpendicular to Tpose bone vector
   private readonly Vector3 normalAxis;  // cross of two vectors
   protected Quaternion currentRotation;  // posed rotation for computing direction
   protected Vector3 currentDirection;
   protected Vector3 currentSideAxis;
   protected Vector3 currentNormalAxis;

   /// <summary>
   /// The bone must have at least one child; its first child's offset sets the rest direction.
   /// </summary>
   public BoneAxisFrame(Bone3D bone, float limitDegrees = 1f)
   {
     SetBone(bone);

     boneIndex = bone.GetDepth();
     character = bone.Character;
     restRotation = character.TPose.Rotations[boneIndex];

     restDirection = bone.Children[0].Offset;   // direction of this bone's 1st child; Tpose environment (removed from hierarchical transformation in Pose)
     restDirection.Normalize();       
     worldDirection = Vector3.Transform(restDirection, restRotation);    // global IK environment
     worldDirection.Normalize();

     this.limitDegrees = limitDegrees;

     limitRadians = MathUtil.DegreesToRadians(limitDegrees);

     // Side axis is perpendicular to the bone; when the bone lies along Z the cross product
     // vanishes, so Y is used instead.
     sideAxis = Vector3.Cross(restDirection, Vector3.UnitZ);
     if (sideAxis.Length() < 0.0001f)
     {
       sideAxis = Vector3.Cross(restDirection, Vector3.UnitY);
     }

     sideAxis.Normalize();

     // Rest direction, side axis and normal axis form an orthonormal frame.
     normalAxis = Vector3.Cross(restDirection, sideAxis);
     normalAxis.Normalize();
     ApplyPose(character.TPose);
   }

   /// <summary>
   /// Replaces the derived axes; the current axes are then taken again from the given ones.
   /// </summary>
   public BoneAxisFrame(Bone3D bone, Vector3 sideAxis, Vector3 normalAxis, float limitDegrees) : this(bone, limitDegrees)
   {
     this.sideAxis = sideAxis;
     this.normalAxis = normalAxis;
     ApplyPose(character.TPose);
   }

   public Bone3D Bone()
   {
     return bone;
   }

   private void SetBone(Bone3D bone)
   {
     this.bone = bone;
   }

   public Quaternion Rotation()
   {
     return currentRotation;
   }

   public Vector3 Direction()
   {
     return currentDirection;
   }

   public Vector3 SideAxis()
   {
     return currentSideAxis;
   }

   public Vector3 NormalAxis()
   {
     return currentNormalAxis;
   }

   public float LimitRadians()
   {
     return limitRadians;
   }

   public virtual void ApplyPose(Pose3D pos)
   {
     // Current axes follow the pose's rotation for this bone, so swing inputs are relative to the
     // posed bone.
     currentRotation = pos.Rotations[boneIndex];  // rotation is back to zero
     currentDirection = Vector3.Transform(restDirection, currentRotation);   
     currentSideAxis = Vector3.Transform(sideAxis, currentRotation);   
     currentNormalAxis = Vector3.Transform(normalAxis, currentRotation);
   }

   public Quaternion ComputeRotation(float p, float y)
   {
     Vector3 r = ComputeDirection(p, y);
     return SwingRotationTo(r);
   }

   /// <summary>
   /// p and y are scaled by limitRadians: with a 1 degree limit, p = 1 tilts by roughly 0.0175
   /// along the side axis before renormalising.
   /// </summary>
   public Vector3 ComputeDirection(float p, float y)
   {
     Vector3 local, n = limitRadians * p * currentSideAxis, n2 = limitRadians * y * currentNormalAxis;
     local = n + n2;

     var global = currentDirection + local;
     global.Normalize();

     return global;
   }

   // Rotation that swings the bone from its T pose direction to the given global direction
   public Quaternion SwingRotationTo(Vector3 targetPose)
   {
     // The swing is computed in world T pose space and then composed with the rest rotation, so
     // the result replaces, not adds to, the current rotation.
     var q = VectorAngles.RotationFromVectors(worldDirection, targetPose) * restRotation;
     q.Normalize();
     return q;
   }

}
