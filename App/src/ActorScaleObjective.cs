/*
 * Fits actor body-proportion scales so that bone offsets measured on a character match target
 * lengths. Each non-null target adds one error term. Targets that drive the same scale share one
 * parameter: forearm and hand both move the arm-length scale, and shin and ankle both move the
 * leg-length scale. ComputeError writes the current parameters into actorProps through
 * ApplyParametersToEditableBones, then measures the character and returns a weighted residual
 * norm. The parameter order is fixed as head, shoulders, feet, arms, legs, skipping groups with no
 * target.
 */
using System;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

public sealed class ActorScaleObjective : ObjectiveFunction
{
    /// <summary>
    /// Target measurements. A null target leaves its term out of the error and also drops that
    /// scale's parameter, unless a sibling target shares the same scale.
    /// </summary>
    private float? adaptHead;
    private float? adaptAClavicle;
    private float? adaptForearm;
    private float? adaptHand;
    private float? adaptShin;
    private float? adaptAnkle;
    private float? adaptToe;
    private ActorProperties actorProps;
    private Character3D character;

    /// <summary>
    /// Number of enabled scale groups, from zero to five, fixed once the constructor has run.
    /// </summary>
    private int parameterCount;

    public ActorScaleObjective(Character3D character, ActorProperties actorProps,
        float? adaptHead,
        float? adaptAClavicle,
        float? adaptForearm,
        float? adaptHand,
        float? adaptShin,
        float? adaptAnkle,
        float? adaptToe)
    {
        this.adaptHead = adaptHead;
        this.adaptAClavicle = adaptAClavicle;
        this.adaptForearm = adaptForearm;
        this.adaptHand = adaptHand;
        this.adaptShin = adaptShin;
        this.adaptAnkle = adaptAnkle;
        this.adaptToe = adaptToe;
        this.actorProps = actorProps;
        this.character = character;

        InitializeParameters();
    }

    /// <summary>
    /// Enables only the head, leg and foot targets, so there are at most three parameters: head,
    /// feet and legs.
    /// </summary>
    public static ActorScaleObjective CreateSubset(Character3D character, ActorProperties actorProps,
        float? adaptHead, float? adaptShin, float? adaptAnkle, float? adaptToe)
    {
        return new ActorScaleObjective(character, actorProps, adaptHead, null, null, null, adaptShin, adaptAnkle, adaptToe);
    }

    /// <summary>
    /// Enables only the shoulder and arm targets, so there are at most two parameters: shoulders
    /// and arms.
    /// </summary>
    public static ActorScaleObjective CreateCore(Character3D character, ActorProperties actorProps,
        float? adaptAClavicle, float? adaptForearm, float? adaptHand)
    {
        return new ActorScaleObjective(character, actorProps, null, adaptAClavicle, adaptForearm, adaptHand, null, null, null);
    }

    private void InitializeParameters()
    {
        parameterCount = 0;
        parameterCount += adaptHead.HasValue ? 1 : 0;
        parameterCount += adaptAClavicle.HasValue ? 1 : 0;
        // Forearm and hand both drive ArmsLengthScale, so either or both adds a single parameter;
        // shin and ankle likewise share LegsLengthScale.
        parameterCount += (adaptForearm.HasValue | adaptHand.HasValue) ? 1 : 0;
        parameterCount += (adaptShin.HasValue | adaptAnkle.HasValue) ? 1 : 0;
        parameterCount += adaptToe.HasValue ? 1 : 0;

        // A zeroed start vector maps every enabled scale to 1.0 once it passes through Clamp.
        SetParameters(new double[parameterCount]);
    }

    public override int GetParameterCount()
    {
        return parameterCount;
    }

    public override bool IsValid()
    {
        return false;
    }

    /// <summary>
    /// Sets parameter values to objective. Then computes last fit residual norm.
    /// </summary>
    /// <param name="x">Parameter values in <see cref="ActorScaleObjective"/> parameter space.</param>
    /// <returns>Last fit residual norm.</returns>
    public override double ComputeError(double[] x)
    {
        ApplyParametersToEditableBones(x);

        // Squared residuals are summed, with hand reach and ankle height weighted 0.5, and the
        // square root is returned. Example: a head residual of 0.2 and a hand residual of 0.4 give
        // 0.04 + 0.5 × 0.16 = 0.12, so the result is about 0.346.
        double residualSum = 0;
        double residual = 0;

        if (adaptHead.HasValue)
        {
            residual = GetHeadHeight(character) - adaptHead.Value;
            residualSum += residual * residual;
        }

        if (adaptAClavicle.HasValue)
        {
            residual = GetShoulderSpan(character) - adaptAClavicle.Value;
            residualSum += residual * residual;
        }

        if (adaptToe.HasValue)
        {
            residual = GetToeLength(character) - adaptToe.Value;
            residualSum += residual * residual;
        }

        if (adaptForearm.HasValue)
        {
            residual = GetForearmLength(character) - adaptForearm.Value;
            residualSum += residual * residual;
        }

        if (adaptHand.HasValue)
        {
            residual = GetHandReach(character) - adaptHand.Value;
            residualSum += 0.5 * residual * residual;
        }

        if (adaptShin.HasValue)
        {
            residual = GetShinLength(character) - adaptShin.Value;
            residualSum += residual * residual;
        }

        if (adaptAnkle.HasValue)
        {
            residual = GetAnkleHeight(character) - adaptAnkle.Value;
            residualSum += 0.5 * residual * residual;
        }

        return Math.Sqrt(residualSum);
    }

    private void ApplyParametersToEditableBones(double[] x)
    {
        // argIndex walks x in the fixed group order head, shoulders, feet, arms, legs, so x must
        // hold at least GetParameterCount() values.
        int argIndex = 0;

        if (adaptHead.HasValue)
        {
            actorProps.HeadSizeScale = (float)Clamp(x[argIndex++], 0.7, 1.3);
        }

        if (adaptAClavicle.HasValue)
        {
            actorProps.ShouldersWidthScale = (float)Clamp(x[argIndex++], 0.8, 1.2);
        }

        if (adaptToe.HasValue)
        {
            actorProps.FeetSizeScale = (float)Clamp(x[argIndex++], 0.7, 1.3);
        }

        if (adaptForearm.HasValue || adaptHand.HasValue)
        {
            actorProps.ArmsLengthScale = (float)Clamp(x[argIndex++], 0.8, 1.2);
        }

        if (adaptShin.HasValue || adaptAnkle.HasValue)
        {
            actorProps.LegsLengthScale = (float)Clamp(x[argIndex++], 0.75, 1.25);
        }
    }

    /// <summary>
    /// Writes the stored parameter vector into actorProps without measuring anything.
    /// </summary>
    public void ApplyCurrentParameters()
    {
        ApplyParametersToEditableBones(GetParameters());
    }

    private double Clamp(double param, double paramMin, double paramMax)
    {
        // Each raw unit moves the scale by 200, so a zero parameter gives 1.0 and 0.001 gives 1.2.
        // A value of 0.002 gives 1.4, which the head range clamps to 1.3, and −0.0015 gives 0.7.
        double value1 = 1.0 + param * 200.0;

        return Math.Max(Math.Min(value1, paramMax), paramMin);
    }

    public static float GetHeadHeight(Character3D character)
    {
        // Head size is taken as 1.1 times the vertical extent of the head's first child offset.
        float enlargementResolutionScale = 1.1f;

        return enlargementResolutionScale * Math.Abs(character.Head.Children[0].Offset.Y);
    }

    public static float GetShoulderSpan(Character3D character)
    {
        // Horizontal distance between the right and left shoulder points, each found by adding the
        // clavicle and shoulder offsets.
        return Math.Abs((character.RClavicle.Offset + character.RShoulder.Offset - character.LClavicle.Offset - character.LShoulder.Offset).X);
    }

    public static float GetToeLength(Character3D character)
    {
        // Foot length is the depth (Z) of the summed foot, toe and toe-child offsets, scaled by
        // 1.7.
        float enlargementResolutionScale = 1.7f;

        return enlargementResolutionScale * Math.Abs((character.RFoot.Offset + character.RToe.Offset + character.RToe.Children[0].Offset).Z);
    }

    public static float GetForearmLength(Character3D character)
    {
        // Arm and leg measurements use only the right side; forearm length is the X extent of the
        // forearm plus hand offsets.
        return Math.Abs((character.RForearm.Offset + character.RHand.Offset).X);
    }

    public static float GetHandReach(Character3D character)
    {
        return Math.Abs(character.RHand.Offset.X);
    }

    public static float GetShinLength(Character3D character)
    {
        // Shin length is the vertical extent of the shin plus foot offsets, while ankle height
        // below uses the foot offset alone.
        return Math.Abs((character.RShin.Offset + character.RFoot.Offset).Y);
    }

    public static float GetAnkleHeight(Character3D character)
    {
        return Math.Abs(character.RFoot.Offset.Y);
    }
}
