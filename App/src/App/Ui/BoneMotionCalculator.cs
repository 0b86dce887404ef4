using System;
using evveTix.CharacterAnimation;
using Microsoft.Xna.Framework;
using evveTix.Biomech.Editor;

namespace App.Ui
{
    /// <summary>
    /// Computes per-frame rotation and position values for one bone of one actor over an inclusive
    /// frame range, plus their finite-difference velocities and accelerations, with the project
    /// frame rate as the time base.
    /// </summary>
    public sealed class BoneMotionCalculator
    {
        public enum LinearMotionType
        {
            Global,
            CenterOfMass,
            Parent,
        }

        public enum RotationType
        {
            Local,
            Global,
        }

        readonly AnimationDocument PresentationWindow;

        public BoneMotionCalculator(AnimationDocument presentationWindow)
        {
            if (presentationWindow == null)
                throw new ArgumentNullException("presentationWindow");

            PresentationWindow = presentationWindow;
        }

        // Calculate the values of the specified metric type for the given bone
        public MetricSet CalculateMetrics(BoneMetric type, Bone3D bone, int actorIndex, int startFrame, int endFrame, RotationType rotationType, LinearMotionType linearMotionType, CharacterKind characterKind)
        {
            // A range needs at least two frames. endFrame is inclusive, so frames 10..14 are five
            // samples.
            if (actorIndex < 0 || endFrame <= startFrame)
                return null;

            MetricSet metricSet = null;

            // This stays false, so every pose read below is the entry's stored Pose and never a
            // non-incremental conversion.
            bool nonIncremental = false;
            switch (type.GetMetricType())
            {
                case BoneMetric.BoneMetricType.EulerAngle:
                    {
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame);
                        CalculateEulerAngles(bone, startFrame, endFrame, rotationType, characterKind, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.AngularVelocity:
                    {
                        // Velocity needs at least three frames here. Otherwise metricSet stays
                        // null and null is returned.
                        if (endFrame - startFrame <= 1) break;
                        // Each value is a difference of two consecutive frames, so the set is one
                        // frame shorter: frames 10..14 give four values, stored under 10..13.
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame - 1);
                        CalculateAngularVelocities(bone, startFrame, endFrame, rotationType, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.AngularAcceleration:
                    {
                        // Acceleration needs at least four frames. Otherwise null is returned.
                        if (endFrame - startFrame <= 2) break;
                        // Second differences use three frames each, so frames 10..14 give three
                        // values, stored under 10..12.
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame - 2);
                        CalculateAngularAccelerations(bone, startFrame, endFrame, rotationType, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.Coordinate:
                    {
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame);
                        CalculateCoordinates(bone, startFrame, endFrame, linearMotionType, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.Velocity:
                    {
                        if (endFrame - startFrame <= 1) break;
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame - 1);
                        CalculateVelocities(bone, startFrame, endFrame, linearMotionType, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.Acceleration:
                    {
                        if (endFrame - startFrame <= 2) break;
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame - 2);
                        CalculateAccelerations(bone, startFrame, endFrame, linearMotionType, actorIndex, nonIncremental, metricSet[0], metricSet[1], metricSet[2]);
                        break;
                    }

                case BoneMetric.BoneMetricType.Quaternion:
                    {
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame);
                        CalculateQuaternions(bone, startFrame, endFrame, rotationType, actorIndex, nonIncremental, metricSet);
                        break;
                    }

                case BoneMetric.BoneMetricType.RotationMatrix:
                    {
                        metricSet = new MetricSet(bone.Name, type, startFrame, endFrame);
                        CalculateRotationMatrices(bone, startFrame, endFrame, rotationType, actorIndex, nonIncremental, metricSet);
                        break;
                    }

                default:
                    throw new ArgumentException("Unknown metric type: " + type.ToString() + ". This is a code error.");
            }

            MetricSetPool.Add(metricSet);
            return metricSet;
        }

        // Check if the bone is the "dummy" center of mass bone.
        private bool IsCenterOfMassBone(Bone3D bone)
        {
            // The center-of-mass bones are identified by name only. They have no rotation of their
            // own, so every rotation metric reports zeros for them.
            return bone.Name == BiomechEditor.CenterOfMassBoneName;
        }

        private bool IsCenterOfMassProjectionBone(Bone3D bone)
        {
            return bone.Name == BiomechEditor.CenterOfMassProjectionToGroundBoneName;
        }

        // Calculate the Euler angles of the given bone in the given range.
        // The values are returned in the arrays x, y, z - each array should be allocated before the call
        private void CalculateEulerAngles(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, CharacterKind characterKind, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            // previousEuler carries the prior frame's angles into MakeContinuous. The first frame
            // is compared against a default-constructed value.
            EulerAngles euler = new EulerAngles();
            EulerAngles previousEuler = new EulerAngles();

            // The range is inclusive, so x, y and z must hold lastFrame - firstFrame + 1 entries.
            for (int index = 0; index < lastFrame - firstFrame + 1; index++)
            {
                if (IsCenterOfMassBone(bone) || IsCenterOfMassProjectionBone(bone))
                {
                    x[index] = y[index] = z[index] = 0f;
                    continue;
                }
                // Retrieve information about this bone, starting from the root
                Pose3D pose;

                pose = RetrievePose(actorIndex, nonIncremental, firstFrame + index);

                // Global composes the rotation from the root down. Local reads only this bone's
                // own entry by its index.
                Quaternion quat = rotationType == RotationType.Global ? bone.GetAbsoluteRotation(pose) : pose.Rotations[bone.Index];

                characterKind.QuaternionToEuler(ref quat, out euler);
                characterKind.MakeContinuous(ref euler, ref previousEuler);

                // Roll maps to X, Pitch to Y and Yaw to Z.
                x[index] = euler.Roll;
                y[index] = euler.Pitch;
                z[index] = euler.Yaw;

                // This must be stored after MakeContinuous has adjusted euler, so the next frame
                // is compared against the adjusted angles.
                previousEuler = euler;
            }
            return;
        }

        // Calculate the angular velocity of the given bone in the given range.
        // The values are returned in the arrays x, y, z - each array should be allocated before the call
        private void CalculateAngularVelocities(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            // This is only read once index >= 1, so its initial value never reaches the output.
            Quaternion prevQuat = new Quaternion();

            for (int index = 0; index < lastFrame - firstFrame + 1; index++)
            {
                if (IsCenterOfMassBone(bone) || IsCenterOfMassProjectionBone(bone))
                {
                    // The first frame has no predecessor and produces no value. Outputs are
                    // written one slot back.
                    if (index < 1)
                        continue;

                    x[index - 1] = y[index - 1] = z[index - 1] = 0f;
                    continue;
                }

                // Retrieve information about this bone, starting from the root
                Pose3D pose = RetrievePose(actorIndex, nonIncremental, firstFrame + index);
                Quaternion quat;

                // Set global (absolute) rotation, if requested
                quat = rotationType == RotationType.Global ? bone.GetAbsoluteRotation(pose) : pose.Rotations[bone.Index];

                if (index >= 1)
                {
                    // The product is the rotation from the previous frame to this one.
                    // QuaternionToAxisAngle yields axis times half-angle, so doubling it and
                    // multiplying by the frame rate gives radians per second. For example, 0.1 rad
                    // per frame about Y at 30 fps gives (0, 0.05, 0) * 2 * 30 = (0, 3, 0).
                    Vector3 av = QuaternionToAxisAngle(quat * Quaternion.Conjugate(prevQuat)) * 2f * (float)PresentationWindow.Project.FrameRate;

                    // Output the results
                    x[index - 1] = av.X;
                    y[index - 1] = av.Y;
                    z[index - 1] = av.Z;
                }

                prevQuat = quat;
            }

            return;
        }

        // Calculate the angular acceleration of the given bone in the given range.
        // The values are returned in the arrays x, y, z - each array should be allocated before the call
        private void CalculateAngularAccelerations(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            Quaternion prevQuat = new Quaternion();
            Vector3 prevVelocity = Vector3.Zero;
            int frameRate = PresentationWindow.Project.FrameRate;

            for (int vi = 0; vi < lastFrame - firstFrame + 1; vi++)
            {
                if (IsCenterOfMassBone(bone) || IsCenterOfMassProjectionBone(bone))
                {
                    // The first two frames produce no acceleration. Outputs are written two slots
                    // back.
                    if (vi < 2)
                        continue;

                    x[vi - 2] = y[vi - 2] = z[vi - 2] = 0f;
                    continue;
                }

                // Retrieve information about this bone, starting from the root
                Pose3D pose = RetrievePose(actorIndex, nonIncremental, firstFrame + vi);
                Quaternion quat;

                // Set global (absolute) rotation, if requested
                quat = rotationType == RotationType.Global ? bone.GetAbsoluteRotation(pose) : pose.Rotations[bone.Index];

                // A velocity exists from the second frame on, and an acceleration from the third,
                // since it needs two velocities.
                if (vi >= 1)
                {
                    Vector3 av = QuaternionToAxisAngle(quat * Quaternion.Conjugate(prevQuat)) * 2f * (float)frameRate;

                    if (vi >= 2)
                    {
                        // Output the results
                        x[vi - 2] = (av.X - prevVelocity.X) * frameRate;
                        y[vi - 2] = (av.Y - prevVelocity.Y) * frameRate;
                        z[vi - 2] = (av.Z - prevVelocity.Z) * frameRate;
                    }

                    // This is updated only when a velocity was computed, so at vi == 2 it holds
                    // the frame 0-to-1 velocity.
                    prevVelocity = av;
                }

                prevQuat = quat;
            }

            return;
        }

        // Convert a quaternion to an axis/angle vector, scaling the axis by the angle
        private Vector3 QuaternionToAxisAngle(Quaternion q)
        {
            // Normalizing keeps W within [-1, 1] for Acos and makes the length of (X, Y, Z) equal
            // the sine of the half-angle.
            q.Normalize();
            if (q.W < 0f) q = -q;
            Vector3 axis = new Vector3(q.X, q.Y, q.Z);
            float norm = Vector3.Distance(axis, Vector3.Zero);
            // Dividing by that length gives a unit axis scaled by the half-angle. The identity has
            // a zero-length axis, so it divides by 1 and returns zero. For example, 90° about X is
            // (0.707, 0, 0, 0.707), which gives (0.785, 0, 0).
            return axis * (float)(System.Math.Acos(q.W) / (norm != 0 ? norm : 1));
        }

        // Calculate the rotation quaternions of the given bone in the given range.
        // Quaternions are returned as 4 floats: x, y, z, w
        private void CalculateQuaternions(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int actorIndex, bool nonIncremental, MetricSet result)
        {
            // Components 0..3 hold X, Y, Z and W.
            for (int index = 0; index < lastFrame - firstFrame + 1; index++)
            {
                if (IsCenterOfMassBone(bone) || IsCenterOfMassProjectionBone(bone))
                {
                    // All four components are zero, W included.
                    result[0][index] = result[1][index] = result[2][index] = result[3][index] = 0f;
                    continue;
                }

                Pose3D pose = RetrievePose(actorIndex, nonIncremental, firstFrame + index);

                // Use global (absolute) rotation if requested, local otherwise
                Quaternion quat = rotationType == RotationType.Global ? bone.GetAbsoluteRotation(pose) : pose.Rotations[bone.Index];

                // Output the results
                result[0][index] = quat.X;
                result[1][index] = quat.Y;
                result[2][index] = quat.Z;
                result[3][index] = quat.W;
            }

            return;
        }

        // Calculate the rotation matrices of the given bone in the given range.
        // Rotation matrices are returned as 9 floats
        private void CalculateRotationMatrices(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int actorIndex, bool nonIncremental, MetricSet results)
        {
            for (int index = 0; index < lastFrame - firstFrame + 1; index++)
            {
                if (IsCenterOfMassBone(bone) || IsCenterOfMassProjectionBone(bone))
                {
                    // The count comes from the metric rather than the nine written below.
                    for (int n = 0; n < results.GetMetric().GetComponentCount(); n++)
                    {
                        results[n][index] = 0f;
                    }

                    continue;
                }

                // Retrieve information about this bone, starting from the root
                Pose3D pose = RetrievePose(actorIndex, nonIncremental, firstFrame + index);

                // Use global (absolute) rotation matrix if requested, local otherwise
                Matrix mtx = rotationType == RotationType.Global ? bone.GetAbsoluteTransform(pose) : bone.GetLocalTransform(pose);

                // Output the results
                results[0][index] = mtx.M11;
                results[1][index] = mtx.M12;
                results[2][index] = mtx.M13;
                results[3][index] = mtx.M21;
                results[4][index] = mtx.M22;
                results[5][index] = mtx.M23;
                results[6][index] = mtx.M31;
                results[7][index] = mtx.M32;
                results[8][index] = mtx.M33;
            }

            return;
        }

        // Retrieve the coordinates of a certain bone in the given settings
        private Vector3 GetBoneTranslation(Bone3D bone, int index, LinearMotionType linearMotionType, int actorIndex, bool nonIncremental)
        {
            // Get hold of the pose we should be reading
            Pose3D pose = RetrievePose(actorIndex, nonIncremental, index);

            Vector3 translation;

            // The center of mass always returns zero in relative coordinate modes
            if (IsCenterOfMassBone(bone))
            {
                // The center of mass relative to itself, or to a parent, is zero. Only the Global
                // mode returns its absolute location.
                if (linearMotionType == LinearMotionType.CenterOfMass || linearMotionType == LinearMotionType.Parent)
                {
                    translation = new Vector3(0f, 0f, 0f);
                }
                else
                {
                    translation = GetCenterOfMass(actorIndex, pose);
                }
            }
            else if (IsCenterOfMassProjectionBone(bone))
            {
                translation = GetCenterOfMass(actorIndex, pose);

                // Relative to the center of mass, the ground projection lies straight below it. A
                // center of mass at height 1.0 gives (0, -1, 0).
                if (linearMotionType == LinearMotionType.CenterOfMass)
                {
                    translation.X = translation.Z = 0f;
                    translation.Y = -translation.Y;
                }
                else if (linearMotionType == LinearMotionType.Parent)
                {
                    translation.X = translation.Z = translation.Y = 0f;
                }
                else
                {
                    // In Global mode the projection is the center of mass with Y set to zero.
                    translation.Y = 0;
                }
            }
            else
            {
                // The parent offset is a difference of absolute positions, so it is expressed in
                // global axes, not in the parent's frame. A bone without a parent gives zero.
                if (linearMotionType == LinearMotionType.Parent)
                {
                    Matrix mtx = bone.GetAbsoluteTransform(pose);

                    if (bone.Parent == null)
                    {
                        translation.X = 0f;
                        translation.Z = 0;
                        translation.Y = 0;
                    }
                    else
                    {
                        Matrix parMtx = bone.Parent.GetAbsoluteTransform(pose);

                        translation = mtx.Translation;
                        Vector3 parTrans = parMtx.Translation;
                        translation.X -= parTrans.X;
                        translation.Y -= parTrans.Y;
                        translation.Z -= parTrans.Z;
                    }
                }
                else
                {
                    translation = bone.GetAbsoluteTransform(pose).Translation;
                }

                // If  we operate in terms of center-of-mass-relative coordinates, subtract the center of mass location
                if (linearMotionType == LinearMotionType.CenterOfMass)
                {
                    Vector3 comLoc = GetCenterOfMass(actorIndex, pose);
                    translation.X -= comLoc.X; translation.Y -= comLoc.Y; translation.Z -= comLoc.Z;
                }
            }

            return translation;
        }

        // Calculate the given bone's location. The resultant floats are passed back in the array arguments
        private void CalculateCoordinates(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            // The range is inclusive, so the arrays must hold lastFrame - firstFrame + 1 entries.
            for (int i = 0; i < lastFrame - firstFrame + 1; i++)
            {
                Vector3 translation = GetBoneTranslation(bone, firstFrame + i, linearMotionType, actorIndex, nonIncremental);

                x[i] = translation.X;
                y[i] = translation.Y;
                z[i] = translation.Z;
            }

            return;
        }

        // Return the absolute coordinates for the character's center of mass for an individual pose
        private Vector3 GetCenterOfMass(int actorIndex, Pose3D pose)
        {
            Character3D character = PresentationWindow.CharacterMocaps[actorIndex].Character;
            // The center of mass is computed on the absolute form of the pose.
            return character.GetCenterOfMass(character.ToAbsolutePose(pose));
        }

        // Calculate the given bone's velocity. The resultant floats are passed back in the array arguments
        private void CalculateVelocities(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            Vector3 prevCoord = Vector3.Zero;

            for (int i = 0; i < lastFrame - firstFrame + 1; i++)
            {
                Vector3 translation = GetBoneTranslation(bone, firstFrame + i, linearMotionType, actorIndex, nonIncremental);

                if (i >= 1)
                {
                    // This is a forward difference times the frame rate. Moving 0.02 per frame at
                    // 30 fps gives 0.6 per second.
                    x[i - 1] = (translation.X - prevCoord.X) * PresentationWindow.Project.FrameRate;
                    y[i - 1] = (translation.Y - prevCoord.Y) * PresentationWindow.Project.FrameRate;
                    z[i - 1] = (translation.Z - prevCoord.Z) * PresentationWindow.Project.FrameRate;
                }

                prevCoord = translation;
            }

            return;
        }

        // Calculate the given bone's acceleration. The resultant floats are passed back in the array arguments
        private void CalculateAccelerations(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int actorIndex, bool nonIncremental, float[] x, float[] y, float[] z)
        {
            Vector3 prevCoord = Vector3.Zero, prevTwoCoord = Vector3.Zero;

            for (int i = 0; i < lastFrame - firstFrame + 1; i++)
            {
                Vector3 translation = GetBoneTranslation(bone, firstFrame + i, linearMotionType, actorIndex, nonIncremental);

                if (i >= 2)
                {
                    // This is the second difference p[i] - 2p[i-1] + p[i-2] times the frame rate
                    // squared. Positions 0, 0.01 and 0.03 at 30 fps give 0.01 * 900 = 9.
                    x[i - 2] = (translation.X + prevTwoCoord.X - 2 * prevCoord.X) * PresentationWindow.Project.FrameRate * PresentationWindow.Project.FrameRate;
                    y[i - 2] = (translation.Y + prevTwoCoord.Y - 2 * prevCoord.Y) * PresentationWindow.Project.FrameRate * PresentationWindow.Project.FrameRate;
                    z[i - 2] = (translation.Z + prevTwoCoord.Z - 2 * prevCoord.Z) * PresentationWindow.Project.FrameRate * PresentationWindow.Project.FrameRate;
                }

                // prevTwoCoord must be shifted before prevCoord is overwritten, or both would hold
                // the same frame.
                prevTwoCoord = prevCoord;
                prevCoord = translation;
            }

            return;
        }

        /// <summary>
        /// Returns null when the actor or frame is out of range, or when a non-incremental pose is
        /// requested and there is neither a cached one nor a converter.
        /// </summary>
        private Pose3D RetrievePose(int actorIndex, bool isNonIncremental, int frame)
        {
            if (actorIndex >= 0 && actorIndex < PresentationWindow.CharacterMocaps.Length)
            {
                PoseEntry[] poses;

                CharacterMocap actor = PresentationWindow.CharacterMocaps[actorIndex];

                poses = actor.GetPoses();

                if (frame >= 0 && frame < poses.Length)
                {
                    PoseEntry frame_data = poses[frame];

                    // If incrementality is requested, return an incremental pose
                    Pose3D pose = frame_data.Pose;
                    if (!isNonIncremental)
                    {
                        return pose;
                    }

                    // If nonincrementality is requested, return a non-incremental pose
                    Pose3D nonIncPose = frame_data.NonIncrementalPose;
                    // The cached non-incremental pose is preferred. A conversion result is not
                    // stored back, so it is redone on every call.
                    if (nonIncPose != null)
                        return nonIncPose;

                    PoseConverter actorTrans = PresentationWindow.GetPoseConverter(actorIndex);
                    return actorTrans != null ? actorTrans.ConvertIncrementalToNonIncremental(pose) : null;
                }
            }
            return null;
        }
    }
}
