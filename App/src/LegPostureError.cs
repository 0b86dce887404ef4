/*
 * Adds a penalty to each pose's error for leg joints turned past fixed ranges. The constructor
 * sets six ranges, converted from degrees to radians. Evaluate adds to errors[i] the sum of both
 * legs' costs for poses[i].KeyPose1, multiplied by Weight. For each leg, the end bone's three
 * Euler angles, the root and hinge bones' Y angles and the X angle of the end bone's first child
 * are each compared with their range; each overshoot, taken as a fraction of the crossed bound's
 * magnitude, is squared and doubled. errors must be at least as long as poses.
 */
using System;
using global::System.Diagnostics;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;
using SharpDX;
using global::evveTix.CharacterAnimation;
using evveTix.ModelData;
using global::evveTix.EulerAngles;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// 脚の各関節が可動域を超えた度合いをポーズの誤差として加算する。
/// </summary>
public sealed class LegPostureError : DeformerBase
{
    /// <summary>
    /// 付け根のボーンの Y 軸回転の可動域。
    /// </summary>
    private readonly JointLimit rootLimitY;

    /// <summary>
    /// 中間のボーンの Y 軸回転の可動域。
    /// </summary>
    private readonly JointLimit hingeLimitY;

    /// <summary>
    /// 末端のボーンの X 軸回転の可動域。
    /// </summary>
    private readonly JointLimit endLimitX;

    /// <summary>
    /// 末端のボーンの Y 軸回転の可動域。
    /// </summary>
    private readonly JointLimit endLimitY;

    /// <summary>
    /// 末端のボーンの Z 軸回転の可動域。
    /// </summary>
    private readonly JointLimit endLimitZ;

    /// <summary>
    /// 末端のボーンの子の X 軸回転の可動域。
    /// </summary>
    private readonly JointLimit endChildLimitX;

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public LegPostureError(SessionSnapshot snapshot) : base(snapshot)
    {
        var rootLimit = new JointLimit();
        // No bound set in this constructor is zero, so ComputePenalty's division by the bound's
        // magnitude is always defined.
        rootLimit.SetMinimum(MathUtil.DegreesToRadians(-45f));
        rootLimit.SetMaximum(MathUtil.DegreesToRadians(45f));
        this.rootLimitY = rootLimit;

        var hingeLimit = new JointLimit();
        hingeLimit.SetMinimum(MathUtil.DegreesToRadians(-45f));
        hingeLimit.SetMaximum(MathUtil.DegreesToRadians(45f));
        this.hingeLimitY = hingeLimit;

        var endX = new JointLimit();
        endX.SetMinimum(MathUtil.DegreesToRadians(-30f));
        // The end bone's X range is asymmetric, from -30 to 90 degrees, so one direction is
        // penalized much earlier: -45 degrees already gives (45 - 30) / 30 = 0.5 and a cost of
        // 0.5.
        endX.SetMaximum(MathUtil.DegreesToRadians(90f));
        this.endLimitX = endX;

        var endY = new JointLimit();
        endY.SetMinimum(MathUtil.DegreesToRadians(-60f));
        endY.SetMaximum(MathUtil.DegreesToRadians(60f));
        this.endLimitY = endY;

        var endZ = new JointLimit();
        endZ.SetMinimum(MathUtil.DegreesToRadians(-45f));
        endZ.SetMaximum(MathUtil.DegreesToRadians(45f));
        this.endLimitZ = endZ;

        var endChild = new JointLimit();
        endChild.SetMinimum(MathUtil.DegreesToRadians(-45f));
        endChild.SetMaximum(MathUtil.DegreesToRadians(45f));
        this.endChildLimitX = endChild;
    }

    /// <summary>
    /// テクスチャーを取得する。このクラスでは使用しない。
    /// </summary>
    public override Texture2DBase GetOutputTexture()
    {
        // Callers get null, because this class only contributes to errors.
        return null;
    }

    /// <summary>
    /// 各ポーズの誤差を加算する。
    /// </summary>
    public override void Evaluate(PoseStore[] poses, double[] errors)
    {
        for (int i = 0; i < poses.Length; i++)
        {
            // The cost is added to errors[i], so values already there from earlier evaluations are
            // kept.
            errors[i] += ComputeCost(poses[i].KeyPose1);
        }
    }

    /// <summary>
    /// ポーズの良さを表すコスト値を計算する関数。
    /// </summary>
    private double ComputeCost(Pose3D pose)
    {
        var current = pose;
        // Both legs are scored the same way and summed before being scaled by Weight.
        double left = (ComputeCost(current, this.GetSession().GetSelectedCharacter().RightLeg) + ComputeCost(pose, this.GetSession().GetSelectedCharacter().LeftLeg)) * Weight;
        return left;
    }

    /// <summary>
    /// ポーズの良さを表すコスト値を計算する関数。
    /// </summary>
    private double ComputeCost(Pose3D pose, BoneLimitSolver leg)
    {
        double num, RX, RZ;

        // Each bone's GetDepth() value is used as its index into pose.Rotations.
        Quaternion q = pose.Rotations[leg.GetEndBone().GetDepth()];
        // The end bone is checked on all three of RX, RY and RZ, each against its own range.
        EulerAngles123 euler = new EulerAngles123(q);
        RX = euler.RX;
        num = euler.RY;
        RZ = euler.RZ;
        double r = ComputeLimitCost(this.endLimitX, RX) + ComputeLimitCost(this.endLimitY, num) + ComputeLimitCost(this.endLimitZ, RZ);

        // For the root and hinge bones only RY is limited, so their other two angles add no cost.
        q = pose.Rotations[leg.GetRootBone().GetDepth()];
        euler = new EulerAngles123(q);
        RX = euler.RY;
        r += ComputeLimitCost(this.rootLimitY, RX);

        q = pose.Rotations[leg.GetHingeBone().GetDepth()];
        euler = new EulerAngles123(q);
        RX = euler.RY;
        r += ComputeLimitCost(this.hingeLimitY, RX);

        // The end bone must have at least one child; otherwise Children[0] fails here.
        q = pose.Rotations[leg.GetEndBone().Children[0].GetDepth()];
        euler = new EulerAngles123(q);
        num = euler.RX;
        r += ComputeLimitCost(this.endChildLimitX, num);

        return r;
    }

    /// <summary>
    /// 指定したオイラー角の許容範囲超過値を評価する。
    /// </summary>
    private static double ComputeLimitCost(JointLimit limit, double angle)
    {
        var x = limit.ComputePenalty(angle);
        // Squaring makes the cost grow quickly with the overshoot, and the factor 2 scales it.
        // Example: a 45-degree maximum passed at 60 degrees gives 15 / 45 = 0.333, and a cost of 2
        // × 0.111 = 0.222.
        return 2.0 * x * x;
    }

    /// <summary>
    /// ポーズの良さを表すコスト値を計算する関数。
    /// </summary>
    private double ComputeBendCost(Pose3D pose, BoneLimitSolver leg)
    {
        var child = leg.GetEndBone().Children[0];
        SharpDX.Vector3 v = child.Offset;
        Quaternion r1 = pose.Rotations[leg.GetRootBone().GetDepth()];
        Quaternion r2 = pose.Rotations[leg.GetHingeBone().GetDepth()];
        Quaternion r3 = pose.Rotations[leg.GetEndBone().GetDepth()];
        SharpDX.Vector3 v2 = SharpDX.Vector3.Transform(v, r3 * r2 * r1);

        // 四肢の曲げ角度のうち 45 度を超えた分を評価する
        float distSwing = (System.Math.Max(VectorAngles.AngleBetween(v, v2) - (float)(Math.PI / 4.0), 0.0f) / (float)Math.PI);

        // 子の子のオフセット
        SharpDX.Vector3 v3 = leg.GetEndBone().Children[0].Children[0].Offset;

        // 自ボーンの回転状態
        Quaternion tq = pose.Rotations[leg.GetEndBone().Children[0].GetDepth()];

        // 子の子の回転位置変化
        SharpDX.Vector3 v4 = SharpDX.Vector3.Transform(v3, tq);

        // ツイスト回転角のうち 22.5 度を超えた分
        float distTwist = (Math.Max(VectorAngles.AngleBetween(v3, v4) - (float)(Math.PI / 8.0), 0.0f) / (float)Math.PI) + distSwing;

        return distTwist;
    }

    /// <summary>
    /// 関節の可動域を表す。
    /// </summary>
    private sealed class JointLimit
    {
        /// <summary>
        /// 最小値。
        /// </summary>
        private float minimum;

        /// <summary>
        /// 最小値を取得する。
        /// </summary>
        public float GetMinimum()
        {
            return this.minimum;
        }

        /// <summary>
        /// 最小値を設定する。
        /// </summary>
        public void SetMinimum(float value)
        {
            this.minimum = value;
        }

        /// <summary>
        /// 最大値を取得する。
        /// </summary>
        public float GetMaximum()
        {
            return this.maximum;
        }

        /// <summary>
        /// 最大値。
        /// </summary>
        private float maximum;

        /// <summary>
        /// 最大値を設定する。
        /// </summary>
        public void SetMaximum(float value)
        {
            this.maximum = value;
        }

        /// <summary>
        /// 指定した値の可動域超過値を評価する。
        /// </summary>
        public double ComputePenalty(double value)
        {
            // Overshoot is relative to the crossed bound: for -45 to 45 degrees, 90 degrees
            // returns 1.0 and -67.5 degrees returns 0.5. Values exactly on a bound return 0.
            var v = value;

            // その値が最大値を超える場合
            if (v > this.GetMaximum())
            {
                // 最大値をどの割合だけ超えているのかを返す。
                return ((value - this.GetMaximum()) / Math.Abs(this.GetMaximum()));
            }
            // その値が最小値を下回る場合
            else if (value < this.GetMinimum())
            {
                // 最小値をどの割合だけ下回っているのかを返す。
                return ((this.GetMinimum() - value) / Math.Abs(this.GetMinimum()));
            }
            else
            {
                // 適正値。
                return 0.0;
            }
        }
    }

    /// <summary>
    /// A cost at or below the threshold counts as none (PoseSampler applies it to its GPU results).
    /// </summary>
    public static double ApplyThreshold(float value, double threshold)
    {
        // Equality counts as no cost. The float is widened to double before comparing, so 0.3f
        // against a threshold of 0.3 counts as above it, because 0.3f widens to about 0.30000001.
        return value > threshold ? value : 0d;
    }
}
