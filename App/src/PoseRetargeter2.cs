/*
 * Turns one frame of 3D body-model joint positions into a solver input for a character pose
 * builder. MatchPose reads most joints through ModifyForFeetPos, which asks TryGetJointFrame for a
 * local frame at that joint (a center plus R, D and Up axes built from neighboring joints). It
 * then shifts the center by that joint's D_offset entry, multiplied by the caller's scale. Toe
 * points are copied unchanged, and face and hand joints are packed into target groups; a face
 * group is also built for each non-null history frame. After the initializer, an invalid ear point
 * is replaced from the eye frame, and the spine and neck points are moved by
 * ProjectEndPointAlongVector relative to the already shifted hip and shoulder points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using brideRo;
using static brideRo.PoseModel;

/// <summary>
/// MatchPose is implemented explicitly, so callers must hold the instance as IPoseMatcher to call
/// it.
/// </summary>
sealed class PoseRetargeter2 : IPoseMatcher
{
    /// <summary>
    /// Set once in the constructor and never reassigned.
    /// </summary>
    readonly IJointIndexMapper m_mapper;

    /// <summary>
    /// Per-joint offsets keyed by joint index. X, Y and Z are applied along the frame's R, D and Up
    /// axes and multiplied by scale. Any joint passed to ModifyForFeetPos whose frame is valid must
    /// have an entry here, or the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    readonly Dictionary<int, Vector3> D_offset = new Dictionary<int, Vector3>
    {
        {  3, new Vector3(  0.0007983782f,  -0.1034116f,  -0.0286849f ) },
        {  1, new Vector3( -0.004360825f,   -0.02892026f, -0.01510456f) },
        {  2, new Vector3(  0.002265453f,   -0.02351585f, -0.01642005f) },
        { 20, new Vector3(  0.0121105f ,     0.01882105f, -0.00129111f ) },
        { 21, new Vector3( -0.01179974f,     0.01628206f, -0.0003145088f ) },
        { 22, new Vector3(  0.02255243f,    -0.0006525797f, 0.002435981f ) },
        { 23, new Vector3( -0.01727913f,    -0.004083922f, -0.006678651f) },
        { 24, new Vector3(  0.01470611f,     0.006207175f,  0.01031032f ) },
        { 25, new Vector3( -0.01982615f,     0.003229171f, 0.00391301f) },
        {  4, new Vector3(  0.007871208f,   -0.01075423f, 0.002523511f) },
        {  5, new Vector3( -0.009687052f,    0.009647342f, 0.004095426f) },
        {  7, new Vector3(  0.01468472f,    -0.0258329f,   0.002628174f) },
        {  8, new Vector3( -0.02527586f,     0.01681095f,  0.002156244f) },
        {  9, new Vector3(  0.01053358f,    -0.00418198f,  0.005709006f) },
        { 10, new Vector3( -0.01119601f,     0.00009153057f, 0.01015604f) },
        {  6, new Vector3(  0.001303845f,   -0.04949374f, -0.03700368f) },
        { 18, new Vector3(  0.001400228f,    0.03683023f, -0.0704279f) },
        { 16, new Vector3(  0.00300118f,    -0.001145718f, -0.08013636f) },
    };

    /// <summary>
    /// Pairs each body-model joint index with a character joint index. Both the left ear and the
    /// left eye pair with the same head effector, so second indices are not unique across the list.
    /// </summary>
    public readonly List<Tuple<int, int>> bonePairs = new List<Tuple<int, int>>
    {
        new Tuple<int, int>( BodyNvar34.JointIndicies.Torso, MocapCharacter.JointIndicies.MiddleSpine ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftHip, MocapCharacter.JointIndicies.LThigh ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightHip, MocapCharacter.JointIndicies.RThigh ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftShoulder, MocapCharacter.JointIndicies.LShoulder ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightShoulder, MocapCharacter.JointIndicies.RShoulder ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftElbow, MocapCharacter.JointIndicies.LForearm ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightElbow, MocapCharacter.JointIndicies.RForearm ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftWrist, MocapCharacter.JointIndicies.LHand ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightWrist, MocapCharacter.JointIndicies.RHand ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftKnee, MocapCharacter.JointIndicies.LShin ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightKnee, MocapCharacter.JointIndicies.RShin ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftAnkle, MocapCharacter.JointIndicies.LFoot ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightAnkle, MocapCharacter.JointIndicies.RFoot ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftBigToe, MocapCharacter.JointIndicies.EffectorLToe ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.RightBigToe, MocapCharacter.JointIndicies.EffectorRToe ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.Neck, MocapCharacter.JointIndicies.Neck ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftEar, MocapCharacter.JointIndicies.EffectorHead ),
        new Tuple<int, int>( BodyNvar34.JointIndicies.LeftEye, MocapCharacter.JointIndicies.EffectorHead ),
    };

    public PoseRetargeter2()
    {
        m_mapper = MocapCharacter.CreateMapperTo(PoseModelIds.BodyNvar34);
    }

    /// <summary>
    /// inputHistory may be null. Scale multiplies only the D_offset shifts, not the joint positions
    /// themselves.
    /// </summary>
    CharacterPoseBuilder.SolverInput IPoseMatcher.MatchPose(PoseData3 input, PoseData3[] inputHistory, float scale)
    {
        var p = input.JointPositionsM;
        // Fields filled by ModifyForFeetPos become InvalidVector3 when their joint frame fails,
        // while the toe fields keep the raw input position. ExtraTargets is null when inputHistory
        // is null, and null history entries are dropped, so it can be shorter than the history.
        var tfi = new CharacterPoseBuilder.SolverInput()
        {
            MiddleSpinePoint = ModifyForFeetPos(BodyNvar34.JointIndicies.Torso, input, scale),
            RefPoint4 = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftHip, input, scale),

            RefPoint2 = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftShoulder, input, scale),
            LeftArmBase = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftElbow, input, scale),
            LeftArmTip = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftWrist, input, scale),
            LeftLegBase = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftKnee, input, scale),
            LeftLegTip = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftAnkle, input, scale),
            RefPoint6 = input.JointPositionsM[BodyNvar34.JointIndicies.LeftBigToe],
            RefPoint8 = input.JointPositionsM[BodyNvar34.JointIndicies.LeftSmallToe],

            RefPoint5 = ModifyForFeetPos(BodyNvar34.JointIndicies.RightHip, input, scale),
            RefPoint3 = ModifyForFeetPos(BodyNvar34.JointIndicies.RightShoulder, input, scale),
            RightArmBase = ModifyForFeetPos(BodyNvar34.JointIndicies.RightElbow, input, scale),
            RightArmTip = ModifyForFeetPos(BodyNvar34.JointIndicies.RightWrist, input, scale),
            RightLegBase = ModifyForFeetPos(BodyNvar34.JointIndicies.RightKnee, input, scale),
            RightLegTip = ModifyForFeetPos(BodyNvar34.JointIndicies.RightAnkle, input, scale),
            RefPoint7 = input.JointPositionsM[BodyNvar34.JointIndicies.RightBigToe],
            RefPoint9 = input.JointPositionsM[BodyNvar34.JointIndicies.RightSmallToe],

            RefPoint0 = ModifyForFeetPos(BodyNvar34.JointIndicies.Neck, input, scale),

            RefPoint1 = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftEar, input, scale),
            MainTargets = MakeFaceFrame(ref input),

            ExtraTargets = inputHistory?.Where(n => n != null).Select(MakeFaceFrameFromHistory).ToArray(),
            LeftTwist = MakeFrameFrom2Consecutive(ref input, true),
            RightTwist = MakeFrameFrom2Consecutive(ref input, false),
        };
        // The left-ear frame needs both ears valid; if it failed, the eye-midpoint frame and the
        // left eye's offset are used instead.
        if (!PoseData3.IsValidPosition(tfi.RefPoint1))
        {
            tfi.RefPoint1 = ModifyForFeetPos(BodyNvar34.JointIndicies.LeftEye, input, scale);
        }
        // Both projections must run after the initializer, because they read the hip and shoulder
        // points after their offsets were applied. Each moves the point onto the plane that
        // bisects the pair it is given.
        tfi.MiddleSpinePoint = ProjectEndPointAlongVector(tfi.MiddleSpinePoint, tfi.RefPoint4, tfi.RefPoint5);
        tfi.RefPoint0 = ProjectEndPointAlongVector(tfi.RefPoint0, tfi.RefPoint2, tfi.RefPoint3);

        return tfi;
    }

    /// <summary>
    /// Packs the nose, both ears and both eyes of one frame as nullable targets, converting each
    /// point through GeometryExtensions.ToNullable.
    /// </summary>
    private CharacterPoseBuilder.SolverInput.ChainTargets MakeFaceFrame(ref PoseData3 frame)
    {
        return new CharacterPoseBuilder.SolverInput.ChainTargets()
        {
            Origin = GeometryExtensions.ToNullable(frame.JointPositionsM[BodyNvar34.JointIndicies.Nose]),
            Direction = GeometryExtensions.ToNullable(frame.JointPositionsM[BodyNvar34.JointIndicies.LeftEar]),
            Tip = GeometryExtensions.ToNullable(frame.JointPositionsM[BodyNvar34.JointIndicies.RightEar]),
            Hinge = GeometryExtensions.ToNullable(frame.JointPositionsM[BodyNvar34.JointIndicies.LeftEye]),
            Limit = GeometryExtensions.ToNullable(frame.JointPositionsM[BodyNvar34.JointIndicies.RightEye]),
        };
    }

    /// <summary>
    /// A hand value of true selects the left elbow, wrist, index knuckle and pinky knuckle; false
    /// selects the right-side set in the same slot order.
    /// </summary>
    private CharacterPoseBuilder.SolverInput.TwistRange MakeFrameFrom2Consecutive( ref PoseData3 f, bool hand )
    {
        var bb = new CharacterPoseBuilder.SolverInput.TwistRange()
        {
            First = GeometryExtensions.ToNullable(f.JointPositionsM[hand ? BodyNvar34.JointIndicies.LeftElbow : BodyNvar34.JointIndicies.RightElbow]),
            Second = GeometryExtensions.ToNullable(f.JointPositionsM[hand ? BodyNvar34.JointIndicies.LeftWrist : BodyNvar34.JointIndicies.RightWrist]),
            Third = GeometryExtensions.ToNullable(f.JointPositionsM[hand ? BodyNvar34.JointIndicies.LeftIndexKnuckle : BodyNvar34.JointIndicies.RightIndexKnuckle]),
            Fourth = GeometryExtensions.ToNullable(f.JointPositionsM[hand ? BodyNvar34.JointIndicies.LeftPinkyKnuckle : BodyNvar34.JointIndicies.RightPinkyKnuckle])
        };
        return bb;
    }

    /// <summary>
    /// Returns the midpoint of two joints; for example, (0,0,0) and (2,4,0) give (1,2,0).
    /// </summary>
    private Vector3 FindPart1(int L1, int L2, PoseData3 input)
    {
        var ll = 0.5f;
        return ll * (input.JointPositionsM[L1] + input.JointPositionsM[L2]);
    }

    /// <summary>
    /// With frame center c, unit axes R, D and Up, offset entry (x, y, z) and scale s, the result
    /// is c + s·(x·R + y·D + z·Up). For example, s = 2 and an entry of (0.01, 0, 0) move the center
    /// 0.02 along R.
    /// </summary>
    private Vector3 ModifyForFeetPos(int joint, PoseData3 input, float scale)
    {
        if (TryGetJointFrame(joint, input, out var p3Offset, out var right, out var fwd, out var up))
        {
            return p3Offset + right * D_offset[joint].X * scale + fwd * D_offset[joint].Y * scale + up * D_offset[joint].Z * scale;
        }
        // Returned when the frame fails, so callers can test the result with IsValidPosition, as
        // MatchPose does for the ear point.
        return NumericsExtensions.InvalidVector3;
    }

    /// <summary>
    /// Slides point along the ray from the farther of first and second until its projection on the
    /// far-to-near axis lands at half that axis's length, which puts it on the plane bisecting the
    /// pair. Example: point (0.5,1,0), first (0,0,0), second (2,0,0). Far is (2,0,0), the cosine is
    /// about 0.832, and the result is (1, 0.667, 0).
    /// </summary>
    private static Vector3 ProjectEndPointAlongVector(Vector3 point, Vector3 first, Vector3 second)
    {
        var firstLength = (first - point).Length();
        var secondLength = (second - point).Length();
        // When the two distances are equal, far is second and near is first.
        var far = firstLength > secondLength ? first : second;
        var near = firstLength > secondLength ? second : first;
        var toPoint = point - far;
        var toNear = near - far;
        var cos = (float)Math.Cos(VectorAngles.AngleBetween(VectorConversions.ToSharpDXVector3(toPoint), VectorConversions.ToSharpDXVector3(toNear)));
        // At about 89.4 degrees or more, dividing by the cosine would send the point toward
        // infinity or backwards, so the point is returned unchanged.
        if (cos > 0.01)
        {
            var halfLength = toNear.Length() / 2f;
            // Dividing the half length by the cosine stretches the slanted ray so that its
            // component along the far-to-near axis equals that half length.
            return far + Vector3.Normalize(toPoint) * halfLength / cos;
        }
        return point;
    }

    /// <summary>
    /// Builds a local frame for joint: c is its center, and R, D and Up are its axes. Each case
    /// sets two axes from neighboring joints, the third is derived by a cross product below, and
    /// all three are normalized. Returns true only if the center and all three axes pass
    /// IsValidPosition. A joint with no case keeps all axes zero.
    /// </summary>
    public static bool TryGetJointFrame(int joint, PoseData3 a, out Vector3 c, out Vector3 R, out Vector3 D, out Vector3 Up)
    {
        Up = Vector3.Zero;
        R = Up;
        D = Up;

        // The ear and eye cases replace this center with the midpoint of their pair.
        c = a.JointPositionsM[joint];

        if (joint == BodyNvar34.JointIndicies.Torso)
        {

            var leftside = a.JointPositionsM[BodyNvar34.JointIndicies.LeftHip] - c;
            var rightside = a.JointPositionsM[BodyNvar34.JointIndicies.RightHip] - c;

            // The cross product of the two hip directions gives the normal of the torso–hips
            // triangle. D points from the hip midpoint to the torso, and R is derived later.
            Up = Vector3.Cross(rightside, leftside);
            D = c - 0.5f * (a.JointPositionsM[BodyNvar34.JointIndicies.LeftHip] + a.JointPositionsM[BodyNvar34.JointIndicies.RightHip]);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftHip)
        {
            D = c - a.JointPositionsM[BodyNvar34.JointIndicies.LeftKnee];
            // This sign is mirrored in the right-hip case (pelvis minus c), so R points toward the
            // body's left on both hips. Shoulders, elbows and wrists use the same mirrored form.
            R = c - a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis];
        }
        else if (joint == BodyNvar34.JointIndicies.RightHip)
        {
            D = c - a.JointPositionsM[BodyNvar34.JointIndicies.RightKnee];
            R = a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c;
        }
        else if (joint == BodyNvar34.JointIndicies.LeftShoulder)
        {

            R = c - a.JointPositionsM[BodyNvar34.JointIndicies.Neck];
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Torso] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.RightShoulder)
        {
            R = a.JointPositionsM[BodyNvar34.JointIndicies.Neck] - c;
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Torso] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftElbow)
        {
            R = c - a.JointPositionsM[BodyNvar34.JointIndicies.LeftShoulder];
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.RightElbow)
        {
            R = a.JointPositionsM[BodyNvar34.JointIndicies.RightShoulder] - c;
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftWrist)
        {
            R = c - a.JointPositionsM[BodyNvar34.JointIndicies.LeftElbow];
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.RightWrist)
        {
            R = a.JointPositionsM[BodyNvar34.JointIndicies.RightElbow] - c;
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftKnee)
        {
            D = a.JointPositionsM[BodyNvar34.JointIndicies.LeftHip] - c;
            Up = Vector3.Cross(D, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - c);
        }
        else if (joint == BodyNvar34.JointIndicies.RightKnee)
        {
            // Unlike the left knee, which sets D and Up, this case sets R and Up, so D is derived
            // below; the ankles differ between sides in the same way.
            R = a.JointPositionsM[BodyNvar34.JointIndicies.RightHip] - c;
            Up = Vector3.Cross(R, c - a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis]);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftAnkle)
        {
            D = a.JointPositionsM[BodyNvar34.JointIndicies.LeftKnee] - c;

            // Up is crossed against the vector from the left knee to the pelvis, not from the
            // ankle.
            Up = Vector3.Cross(D, a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - a.JointPositionsM[BodyNvar34.JointIndicies.LeftKnee]);
        }
        else if (joint == BodyNvar34.JointIndicies.RightAnkle)
        {
            R = a.JointPositionsM[BodyNvar34.JointIndicies.RightKnee] - c;
            Up = Vector3.Cross(R, a.JointPositionsM[BodyNvar34.JointIndicies.RightKnee] - a.JointPositionsM[BodyNvar34.JointIndicies.Pelvis]);
        }
        else if (joint == BodyNvar34.JointIndicies.LeftBigToe)
        {
            R = a.JointPositionsM[BodyNvar34.JointIndicies.LeftSmallToe] - c;
            // Up runs from the ankle to the big toe and R lies between the two toes; D is derived
            // below.
            Up = c - a.JointPositionsM[BodyNvar34.JointIndicies.LeftAnkle];
        }
        else if (joint == BodyNvar34.JointIndicies.RightBigToe)
        {
            R = c - a.JointPositionsM[BodyNvar34.JointIndicies.RightSmallToe];
            Up = c - a.JointPositionsM[BodyNvar34.JointIndicies.RightAnkle];
        }
        else if (joint == BodyNvar34.JointIndicies.Neck)
        {
            // D runs from the torso to the neck. R uses the ear pair, else the eye pair, else the
            // shoulders, taking the first pair whose two points are both valid.
            D = c - a.JointPositionsM[BodyNvar34.JointIndicies.Torso];
            var leftEar = a.JointPositionsM[BodyNvar34.JointIndicies.LeftEar];
            var rightEar = a.JointPositionsM[BodyNvar34.JointIndicies.RightEar];
            if (PoseData3.IsValidPosition(leftEar) && PoseData3.IsValidPosition(rightEar))
            {
                R = leftEar - rightEar;
            }
            else
            {
                var leftEye = a.JointPositionsM[BodyNvar34.JointIndicies.LeftEye];
                var rightEye = a.JointPositionsM[BodyNvar34.JointIndicies.RightEye];
                if (PoseData3.IsValidPosition(leftEye) && PoseData3.IsValidPosition(rightEye))
                {
                    R = leftEye - rightEye;
                }
                else
                {
                    R = a.JointPositionsM[BodyNvar34.JointIndicies.LeftShoulder] - a.JointPositionsM[BodyNvar34.JointIndicies.RightShoulder];
                }

            }
        }
        else if (joint == BodyNvar34.JointIndicies.LeftEar || joint == BodyNvar34.JointIndicies.RightEar)
        {
            var LEarBase = a.JointPositionsM[BodyNvar34.JointIndicies.LeftEar];
            var REarBase = a.JointPositionsM[BodyNvar34.JointIndicies.RightEar];
            // Both ear joints get the same frame at the ear midpoint, with D from neck to nose and
            // R from right ear to left ear; Up is derived below.
            c = 0.5f * (LEarBase + REarBase);
            D = a.JointPositionsM[BodyNvar34.JointIndicies.Nose] - a.JointPositionsM[brideRo.PoseModel.BodyNvar34.JointIndicies.Neck];
            R = LEarBase - REarBase;

        }
        else if (joint == BodyNvar34.JointIndicies.LeftEye || joint == BodyNvar34.JointIndicies.RightEye)
        {
            var LEyeBase = a.JointPositionsM[BodyNvar34.JointIndicies.LeftEye];
            var REyeBase = a.JointPositionsM[BodyNvar34.JointIndicies.RightEye];
            c = 0.5f * (LEyeBase + REyeBase);
            D = a.JointPositionsM[BodyNvar34.JointIndicies.Nose] - a.JointPositionsM[brideRo.PoseModel.BodyNvar34.JointIndicies.Neck];
            R = LEyeBase - REyeBase;
            
        }
        // Only the first zero axis, checked in R, D, Up order, is derived. The cross orders (D×Up,
        // Up×R, R×D) keep the same cyclic handedness, but the two given axes are never made
        // perpendicular to each other.
        if (R == Vector3.Zero)
        {
            R = Vector3.Cross(D, Up);
        }
        else if (D == Vector3.Zero)
        {
            D = Vector3.Cross(Up, R);
        }
        else if (Up == Vector3.Zero)
        {
            Up = Vector3.Cross(R, D);
        }

        // After normalizing, only the directions of the neighbor vectors matter, not body size; a
        // zero vector turns into NaN components here.
        R = Vector3.Normalize(R);
        D = Vector3.Normalize(D);
        Up = Vector3.Normalize(Up);
        // A single invalid center or axis makes the whole frame fail.
        return PoseData3.IsValidPosition(c) && PoseData3.IsValidPosition(R) && PoseData3.IsValidPosition(D)
            && PoseData3.IsValidPosition(Up);
    }

    /// <summary>
    /// A method with a ref parameter cannot be converted to a Func, so this by-value wrapper lets
    /// MatchPose pass it to Select over the history.
    /// </summary>
    private CharacterPoseBuilder.SolverInput.ChainTargets MakeFaceFrameFromHistory(PoseData3 frame)
    {
        return MakeFaceFrame(ref frame);
    }
}
