/*
 * Builds a biped-style target skeleton from a character, plus a bone map pairing the character's
 * bones with it. GetBoneNameMap supplies the renamed bones, CreateBipedCharacter builds the
 * skeleton from them and adds clavicle and shoulder turns about Z, then bakes the resulting joint
 * positions into translations under identity rotations. CreateBoneMap pairs the character's bones
 * with the result by index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SharpDX;

namespace evveTix.CharacterAnimation.MotionTransfer
{
    [Description("3ds Max Biped")]
    public class Autodesk3DMAXBipedExportProfile : MotionTransferProfileBase
    {
        static Skeleton CreateBipedCharacter(Character3D character)
        {
            var bipedCharacter = SkeletonHelper.BuildSkeleton(character, GetBoneNameMap(character));
            //Override clavicle angles with custom values.
            var bipedPose = bipedCharacter.RefPose.Clone();
            // The adjusted pose is a clone of RefPose; each side gets its own clavicle angle, and
            // the value from GetDepth indexes both the pose rotations and the bone matrices.
            float angleL = character.GetPreferedClavicleAngleInRadians(character.LClavicle, 0);
            float angleR = character.GetPreferedClavicleAngleInRadians(character.RClavicle, 0);
            // Each clavicle turns by its angle about Z and the shoulder below it by the negated
            // angle minus a quarter turn, so the two added angles sum to −π/2; e.g. angleL = 0.3
            // gives 0.3 and about −1.871. The right side mirrors this and sums to +π/2.
            bipedPose.Rotations[character.LClavicle.GetDepth()] *= Quaternion.Normalize(Quaternion.RotationAxis(Vector3.UnitZ, angleL));
            bipedPose.Rotations[character.LShoulder.GetDepth()] *= Quaternion.Normalize(Quaternion.RotationAxis(Vector3.UnitZ, -MathUtil.PiOverTwo - angleL));
            bipedPose.Rotations[character.RClavicle.GetDepth()] *= Quaternion.Normalize(Quaternion.RotationAxis(Vector3.UnitZ, angleR));
            bipedPose.Rotations[character.RShoulder.GetDepth()] *= Quaternion.Normalize(Quaternion.RotationAxis(Vector3.UnitZ, MathUtil.PiOverTwo - angleR));
            // Global matrices of the adjusted pose; their translations are the joint positions
            // kept once all rotations are cleared.
            var globalTransforms = bipedCharacter.CreateBoneMatrices(bipedPose);

            //Setup remaining properties.
            bipedCharacter.CoordinateSystemScale = 1;
            // Rotations are cleared only after the matrices were taken, so the rest pose keeps the
            // adjusted joint positions solely through the translations set below.
            bipedCharacter.RefPose.SetRotationsToIdentity();
            for (int i = 0; i < bipedCharacter.Bones.Count; i++)
            {
                var bone = bipedCharacter.Bones[i];
                // A parentless bone keeps its global position as its local translation.
                if (bone.Parent == null)
                {
                    bone.LocalTranslation = globalTransforms[i].TranslationVector;
                }
                else
                {
                    var parentIndex = bone.Parent.GetDepth();
                    // Each bone stores its global position minus its parent's, e.g. a parent at
                    // (0,0,10) and a child at (2,0,12) give the child (2,0,2).
                    bone.LocalTranslation = globalTransforms[i].TranslationVector - globalTransforms[parentIndex].TranslationVector;
                }
                // Joints are reset to identity absolute rotation to match the cleared pose
                // rotations.
                bone.Joint.SetAbsoluteRotation(Quaternion.Identity);
            }
            // The pose translation takes the global position of bone 0.
            bipedCharacter.RefPose.Translation = globalTransforms[0].TranslationVector;
            // CurrentPose starts from a clone of the finished reference pose.
            bipedCharacter.CurrentPose = bipedCharacter.RefPose.Clone();

            return bipedCharacter;
        }

        static BoneMap CreateBoneMap(Character3D character)
        {
            // Entries pair character.Bones[i] with biped.Bones[i] by index, with both weights at
            // 1, so this relies on the biped skeleton listing its bones in the character's order
            // and holding at least as many.
            var biped = CreateBipedCharacter(character);
            var boneMap = new BoneMap();
            for (int i = 0; i < character.Bones.Count; i++)
                boneMap.AddItem(character.Bones[i], biped.Bones[i].Name, 1, 1);
            return boneMap;
        }

        /// <summary>Returns a dictionary that maps bone names in the given character to equivalent biped bone names.</summary>
        static IReadOnlyDictionary<string, string> GetBoneNameMap(Character3D character)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so two named character
            // bones sharing a name, or one named like a literal finger key below, stop the build.
            var map = new Dictionary<string, string>();
            map.Add(character.Root.Name, "Bip01");
            map.Add(character.LowerSpine.Name, "Bip01 Pelvis");
            map.Add(character.MiddleSpine.Name, "Bip01 Spine");
            map.Add(character.Chest.Name, "Bip01 Spine1");
            map.Add(character.Neck.Name, "Bip01 Spine2");
            map.Add(character.Head.Name, "Bip01 Head");
            map.Add(character.LThigh.Name, "Bip01 L Thigh");
            map.Add(character.LShin.Name, "Bip01 L Calf");
            map.Add(character.LFoot.Name, "Bip01 L Foot");
            map.Add(character.LToe.Name, "Bip01 L Toe0");
            map.Add(character.RThigh.Name, "Bip01 R Thigh");
            map.Add(character.RShin.Name, "Bip01 R Calf");
            map.Add(character.RFoot.Name, "Bip01 R Foot");
            map.Add(character.RToe.Name, "Bip01 R Toe0");
            map.Add(character.LClavicle.Name, "Bip01 L Clavicle");
            map.Add(character.LShoulder.Name, "Bip01 L UpperArm");
            map.Add(character.LForearm.Name, "Bip01 L Forearm");
            map.Add(character.LHand.Name, "Bip01 L Hand");
            // Finger bones are keyed by fixed source names rather than character properties: first
            // digits 0 to 4 run index, middle, ring, pinky and thumb, and a second digit of 1 or 2
            // marks proximal or middle.
            map.Add("LIndex_Metacarpal", "Bip01 L Finger0");
            map.Add("LIndex_Proximal", "Bip01 L Finger01");
            map.Add("LIndex_Middle", "Bip01 L Finger02");
            map.Add("LMiddle_Metacarpal", "Bip01 L Finger1");
            map.Add("LMiddle_Proximal", "Bip01 L Finger11");
            map.Add("LMiddle_Middle", "Bip01 L Finger12");
            map.Add("LRing_Metacarpal", "Bip01 L Finger2");
            map.Add("LRing_Proximal", "Bip01 L Finger21");
            map.Add("LRing_Middle", "Bip01 L Finger22");
            map.Add("LPinky_Metacarpal", "Bip01 L Finger3");
            map.Add("LPinky_Proximal", "Bip01 L Finger31");
            map.Add("LPinky_Middle", "Bip01 L Finger32");
            map.Add("LThumb_Metacarpal", "Bip01 L Finger4");
            map.Add("LThumb_Proximal", "Bip01 L Finger41");
            map.Add("LThumb_Middle", "Bip01 L Finger42");
            map.Add(character.RClavicle.Name, "Bip01 R Clavicle");
            map.Add(character.RShoulder.Name, "Bip01 R UpperArm");
            map.Add(character.RForearm.Name, "Bip01 R Forearm");
            map.Add(character.RHand.Name, "Bip01 R Hand");
            map.Add("RIndex_Metacarpal", "Bip01 R Finger0");
            map.Add("RIndex_Proximal", "Bip01 R Finger01");
            map.Add("RIndex_Middle", "Bip01 R Finger02");
            map.Add("RMiddle_Metacarpal", "Bip01 R Finger1");
            map.Add("RMiddle_Proximal", "Bip01 R Finger11");
            map.Add("RMiddle_Middle", "Bip01 R Finger12");
            map.Add("RRing_Metacarpal", "Bip01 R Finger2");
            map.Add("RRing_Proximal", "Bip01 R Finger21");
            map.Add("RRing_Middle", "Bip01 R Finger22");
            map.Add("RPinky_Metacarpal", "Bip01 R Finger3");
            map.Add("RPinky_Proximal", "Bip01 R Finger31");
            map.Add("RPinky_Middle", "Bip01 R Finger32");
            map.Add("RThumb_Metacarpal", "Bip01 R Finger4");
            map.Add("RThumb_Proximal", "Bip01 R Finger41");
            map.Add("RThumb_Middle", "Bip01 R Finger42");
            return map;
        }
    }
}
