using System.Numerics;

/// <summary>   Implements matching end effector constraint.  </summary>
internal sealed class PhysicsChainSolver : AnimatedElement
{
    /// <summary>   Number of solver cycles. </summary>
    int solverNumCycles = 4;
    /// <summary>   List of constructs. </summary>
    ChainBone[] consts = new ChainBone[0];
    /// <summary>   How strongly the attached node keeps its own position. </summary>
    float stability;
    /// <summary>   Whether the solver was inactive on the last update. </summary>
    bool outerAnimation;
    /// <summary>   Flags of the bones that attract the attached node. </summary>
    bool[] prospectiveAttractor;

    /// <summary>   Preparations for simulation; returns false if configuration is invalid.  </summary>
    /// <param name="msg">  [in,out] The message.  </param>
    /// <returns>   true if it succeeds, false if it fails. </returns>
    public override bool Validate(ref string msg)
    {
        if (consts.Length == 0)
        {
            msg = ResourceStrings4.GetString(-194566963);
            return false;
        }

        // check each construct
        foreach (var c in consts)
        {
            if (!c.Validate(ref msg))
                return false;
        }

        // mandatory joints must be distinct
        for (int i = 0; i < consts.Length; ++i)
            for (int j = 0; j < consts.Length; ++j)
                if (i != j && consts[i].MandatoryJoint == consts[j].MandatoryJoint)
                {
                    msg = consts[i].MandatoryJoint.Name + ResourceStrings4.GetString(-194566918);
                    return false;
                }

        // valid inclineer index and its index
        for (int i = 0; i < consts.Length; ++i)
        {
            for (int j = 0; j < consts[i].CoList.Length; ++j)
            {
                var inclId = consts[i].CoList[j];
                // Entries in CoList are indices into consts and must be non-negative, not the
                // bone's own index, and less than consts.Length.
                if (inclId < 0)
                {
                    msg = consts[i].MandatoryJoint.Name + ResourceStrings4.GetString(-194566340) + i + ResourceStrings4.GetString(-194566315);
                    return false;
                }

                if (inclId == i)
                {
                    msg = consts[i].MandatoryJoint.Name + ResourceStrings4.GetString(-194566340) + i + ResourceStrings4.GetString(-194566244);
                    return false;
                }

                if (inclId >= consts.Length)
                {
                    msg = consts[i].MandatoryJoint.Name + ResourceStrings4.GetString(-194566340) + i + ResourceStrings4.GetString(-194566187);
                    return false;
                }

                // positive rule: inclined bone must not be an inclineer of other bones
                for (int k = 0; k < consts.Length; ++k)
                    if (inclId == k)
                        for (int l = 0; l < consts[k].CoList.Length; ++l)
                            if (consts[k].CoList[l] == i)
                            {
                                msg = ResourceStrings4.GetString(-194566633) + consts[k].MandatoryJoint.Name + ResourceStrings4.GetString(-194566606) +
                                    consts[i].MandatoryJoint.Name + ResourceStrings4.GetString(-194566586);
                                return false;
                            }

                // negative rule: inclineer must not be simultaneously an inclined bone of other inclineers
                for (int k = 0; k < consts[i].CoList.Length; ++k)
                    if (j != k && consts[i].CoList[k] == inclId)
                    {
                        msg = ResourceStrings4.GetString(-194566557) + inclId + ResourceStrings4.GetString(-194566537) + consts[i].MandatoryJoint.Name;
                        return false;
                    }
            }
        }

        return true;
    }

    /// <summary>   Marks the bones that attract the attached node.  </summary>
    protected override void OnAttach()
    {
        // Computed once on attach; if consts or a CoList changes afterwards, the flags are stale
        // until the next attach.
        prospectiveAttractor = new bool[consts.Length];

        for (int i = 0; i < consts.Length; ++i)
        {
            prospectiveAttractor[i] = IsProspectiveAttractor(i);
        }
    }

    /// <summary>   Is prospective attractor.  </summary>
    /// <param name="index">    Zero-based index of the bone.    </param>
    /// <returns>   true if no bone lists it as an inclineer, false otherwise. </returns>
    bool IsProspectiveAttractor(int index)
    {
        // not being any of inclineer should be the condition
        for (int i = 0; i < consts.Length; ++i)
            for (int j = 0; j < consts[i].CoList.Length; ++j)
                if (consts[i].CoList[j] == index)
                    return false;

        return true;
    }

    /// <summary>   Runs the solver iterations.  </summary>
    public override void Update()
    {
        // After one inactive update has pushed the zero scale down to the joints, further inactive
        // updates do nothing.
        if (Scale <= 0 && outerAnimation)
            return;

        Scale = VectorExtensions2.Clamp(Scale, 0f, 1f);
        foreach (var c in consts)
            c.MandatoryJoint.Scale = Scale;

        if (Scale <= 0)
        {
            outerAnimation = true;
            return;
        }

        outerAnimation = false;

        // Several cycles are run because moving the node changes what each bone corrects; more
        // cycles converge further at a higher cost.
        for (int iter = 0; iter < solverNumCycles; ++iter)
        {

            // set BoneCorrection
            for (int i = 0; i < consts.Length; ++i)
                if (prospectiveAttractor[i]) consts[i].BoneCorrecting(consts);

            var targetPos = CalcTargetPos();

            // The node is moved before BoneCorrect, so bones correct against the new position.
            attachedNode.Position = targetPos;

            for (int i = 0; i < consts.Length; ++i)
                if (prospectiveAttractor[i]) consts[i].BoneCorrect(targetPos, consts);
        }
    }

    /// <summary>   Calculates the target position.  </summary>
    /// <returns>   The calculated target position. </returns>
    private Vector3 CalcTargetPos()
    {
        var result = attachedNode.Position;

        // A stability of 1 or more keeps the node where it is.
        if (stability >= 1)
            return result;

        var coefS = 0f;
        for (int i = 0; i < consts.Length; ++i)
            if (prospectiveAttractor[i])
                coefS += consts[i].Intensity;

        for (int i = 0; i < consts.Length; ++i)
        {
            if (prospectiveAttractor[i] && coefS > 0)
                result += (consts[i].MandatoryJoint.GetChild(0).WorldPosition - attachedNode.Position) *
                    (consts[i].Intensity / VectorExtensions2.Clamp(coefS, 1, coefS));
        }

        return Vector3.Lerp(result, attachedNode.Position, stability);
    }
}
