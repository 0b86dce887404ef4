/*
 * Reshapes a skinned character from an appearance description and fits it to a target height. The
 * constructor resolves fifteen extra bones by name, takes the rest-pose render vertices and
 * remembers the indices of the highest and lowest one. Apply writes per-bone LocalScale,
 * ExtraOffset and Morph values. RecalculateMatrices then rebuilds a skin matrix per slot from the
 * default and shaped bind poses. RecalculateModelTransform skins the two remembered vertices
 * through SampleVertex to measure the shaped height, and writes the resulting scale and
 * translations back to the character and into the matrix GetPoseTransform returns.
 */
using evveTix.CharacterAnimation;
using System;
using System.Numerics;
using Vector3 = SharpDX.Vector3;

sealed class BodyShapeApplier
{
    private readonly SkinnedCharacter _skinnedCharacter;

    /// <summary>
    /// Rest-pose render vertices: each vertex stores its bone indices in Tangent and its weights in
    /// Binormal, which is how SampleVertex reads them.
    /// </summary>
    private readonly VertexData[] _characterNmarks;

    private readonly Character3D _character;

    /// <summary>
    /// Per-slot model-space matrices built only from DefaultOffset; InvModelData holds their
    /// inverses.
    /// </summary>
    private readonly SharpDX.Matrix[] ModelData;

    private readonly SharpDX.Matrix[] InvModelData;

    /// <summary>
    /// Per-slot bind poses built from the shaped LocalScale, ExtraOffset and ShapedOffset.
    /// </summary>
    private readonly SharpDX.Matrix[] XBindPoses;

    /// <summary>
    /// Indices into _characterNmarks of the vertices with the greatest and least rest Y; they are
    /// chosen once and reused after every reshape.
    /// </summary>
    private readonly int _highestIndex;

    private readonly int _lowestIndex;

    /// <summary>
    /// Each slot starts as identity and is overwritten by each Apply; SampleVertex blends these.
    /// </summary>
    public readonly SharpDX.Matrix[] SkinMatrices;

    private SharpDX.Matrix _model_transform = SharpDX.Matrix.Identity;

    private readonly Bone3D _belly_lower;
    private readonly Bone3D _belly_middle;
    private readonly Bone3D _belly_upper;
    private readonly Bone3D _lower_spine_twin;
    private readonly Bone3D _middle_spine_twin;
    private readonly Bone3D _chest_twin;
    private readonly Bone3D _right_breast;
    private readonly Bone3D _left_breast;
    private readonly Bone3D _waist;
    private readonly Bone3D _waist_twin;
    private readonly Bone3D _pelvis;
    private readonly Bone3D _pelvis_twin;
    private readonly Bone3D _left_shoulder;
    private readonly Bone3D _right_shoulder;
    private readonly Bone3D _head_twin;

    public BodyShapeApplier(SkinnedCharacter skinnedCharacter)
    {
        _skinnedCharacter = skinnedCharacter;
        _character = skinnedCharacter.GetCharacter();

        _belly_lower = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603684));
        _belly_middle = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603667));
        _belly_upper = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603649));
        _lower_spine_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603648));
        _middle_spine_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603626));
        _chest_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603587));
        _right_breast = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603581));
        _left_breast = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603567));
        _waist = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603537));
        _waist_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603526));
        _pelvis = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603531));
        _pelvis_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194604026));
        _left_shoulder = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194604009));
        _right_shoulder = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603993));
        _head_twin = _character.FindBoneCaseInsensitive(ResourceStrings4.GetString(-194603977));

        _characterNmarks = skinnedCharacter.BuildRenderVertices();

        ModelData = new SharpDX.Matrix[_character.Bones.Count];
        InvModelData = new SharpDX.Matrix[_character.Bones.Count];
        XBindPoses = new SharpDX.Matrix[_character.Bones.Count];
        SkinMatrices = new SharpDX.Matrix[_character.Bones.Count];

        for (int i = 0; i < _character.Bones.Count; i++) SkinMatrices[i] = SharpDX.Matrix.Identity;

        // Находим самый высокий и самый низкий vertex:
        {
            // The comparisons are strict, so on equal Y the first vertex found is kept; with no
            // vertices both indices stay 0.
            int mh = 0; float mhh = float.MinValue;
            int ml = 0; float mlh = float.MaxValue;

            for (int i = 0; i < _characterNmarks.Length; i++)
            {
                var w = _characterNmarks[i];

                if (w.Position.Y > mhh)
                {
                    mhh = w.Position.Y;
                    mh = i;
                }

                if (w.Position.Y < mlh)
                {
                    mlh = w.Position.Y;
                    ml = i;
                }
            }

            _highestIndex = mh;
            _lowestIndex = ml;
        }
    }

    /// <summary>
    /// Returns the matrix from the last Apply, or identity before the first one.
    /// </summary>
    public SharpDX.Matrix GetPoseTransform()
    {
        return _model_transform;
    }

    /// <summary>
    /// With a null appearance, the bone settings from any earlier Apply stay in place and only the
    /// height falls back to the character default. The matrices are rebuilt either way, and the
    /// model transform must come after RecalculateMatrices because it samples the new SkinMatrices.
    /// </summary>
    public void Apply(ActorAppearance appearance)
    {
        float characterHeight;
        if (appearance != null)
        {
            this.SetBoneMorphAndExtraOffsets(appearance);

            characterHeight = appearance.Height;
        }
        else
        {
            characterHeight = _character.DefaultHeight;
        }

        this.RecalculateMatrices();
        this.RecalculateModelTransform(characterHeight);
    }

    private void SetBoneMorphAndExtraOffsets(ActorAppearance appearance)
    {
        // Each ratio to a Stretched value below equals 1 when the chosen shape's value matches
        // Stretched, which leaves that axis unscaled.
        var scale = appearance.Gender == Gender.Female ? BodyShape.Slender : BodyShape.Broad;

        var clav_x = scale.GetBoneScale01() / BodyShape.Stretched.GetBoneScale01();
        clav_x *= appearance.ShouldersWidthScale;

        _character.LClavicle.LocalScale =
        _character.RClavicle.LocalScale = new Vector3(clav_x, 1.0f, 1.0f);

        _character.Chest.LocalScale =
        _character.MiddleSpine.LocalScale =
        _character.LowerSpine.LocalScale = new Vector3(
            scale.GetBoneScale03() / BodyShape.Stretched.GetBoneScale03(),
            1.0f,
            scale.GetBoneScale04() / BodyShape.Stretched.GetBoneScale04());

        Vector3 RootScales = new Vector3
            (
                scale.GetBoneScale05() / BodyShape.Stretched.GetBoneScale05(),
                1.0f,
                scale.GetBoneScale06() / BodyShape.Stretched.GetBoneScale06()
            );
        if(appearance.Gender == Gender.Female)
        {
            if(appearance.HipsSize>0)
            {
                // Applies only to females with a positive HipsSize; for example, HipsSize 2
                // multiplies X by exp(0.1), about 1.105.
                RootScales.X *= (float)Math.Exp(appearance.HipsSize*0.05f);
            }
        }
        this._character.Root.LocalScale = RootScales;

        // Example: BustSize 0 and GetBoneScale08 1.2 give 1 * 0.7 * 0.2 = 0.14, so cbreast is (0,
        // -0.21, 0.28); the component-wise product then drops the X part of each DefaultOffset.
        var breastScale = (appearance.BustSize + 1.0f) * 0.7f * (scale.GetBoneScale08() - 1.0f);
        var cbreast = breastScale * new Vector3(0.0f, -1.5f, 2.0f);
        _right_breast.ExtraOffset = _right_breast.DefaultOffset * cbreast;
        _left_breast.ExtraOffset = _left_breast.DefaultOffset * cbreast;

        var breastMorph = new Vector3(breastScale * 0.5f);
        _right_breast.Morph =
        _left_breast.Morph = breastMorph;

        // BmiScale grows exponentially and NormalScale linearly, both by 0.02. For example,
        // BodyMassIndex 0 gives torsoWidthScaleSh = 0.9 * (e^0.5 - 1) * 0.02, about 0.0117, and
        // belly is 0 whenever BellySize is 0.
        float
            torsoWidthScaleSh = 0.9f * BmiScale(appearance.BodyMassIndex + 0.5f),
            cs = NormalScale(appearance.ChestSize),
            ws = NormalScale(appearance.WaistSize * 5.0f),
            hipsFromShape = NormalScale(2.0f * (scale.GetBoneScale05() / BodyShape.Stretched.GetBoneScale05() - 1.0f)),
            hips = BmiScale((appearance.HipsSize + hipsFromShape) * 1.0f),
            belly = ((float)Math.Exp(appearance.BellySize) - 1.0f) * (appearance.BodyMassIndex + 1.3f) * 0.5f;

        // belly:
        _belly_lower.ExtraOffset = _belly_lower.DefaultOffset * belly * 0.3f;
        _belly_middle.ExtraOffset = _belly_middle.DefaultOffset * belly * 0.3f;
        _belly_upper.ExtraOffset = _belly_upper.DefaultOffset * belly * 0.3f;

        //waist:
        var waistl = BmiScale(appearance.BellySize) * (appearance.BodyMassIndex + 1.3f) * 0.5f;

        _belly_lower.Morph = new Vector3(waistl * 3.0f);
        _belly_middle.Morph = new Vector3(waistl * 3.0f);
        _belly_upper.Morph = new Vector3(waistl * 2.0f);

        // Multiplying by (1, 0, 1) zeroes the Y part, so clavicle vertices are pushed only in X
        // and Z.
        var _morph2 = new Vector3(1.0f * (torsoWidthScaleSh + cs)) * new Vector3(1, 0, 1);

        _character.LClavicle.Morph =
        _character.RClavicle.Morph = _morph2;

        var max_shoulder_offset_ = torsoWidthScaleSh * 0.5f;
        var just_shoulders = max_shoulder_offset_ + 0.5f * cs;

        _character.LShoulder.Morph =
        _character.RShoulder.Morph =
        _left_shoulder.Morph =
        _right_shoulder.Morph = new Vector3(just_shoulders);

        // A positive ChestSize leaves the minimum at max_shoulder_offset_, so forearms ignore
        // chest growth; a negative ChestSize shrinks them along with the shoulders.
        var fore = Math.Min(max_shoulder_offset_, just_shoulders) * 0.7f;

        _character.LForearm.Morph = new Vector3(fore);
        _character.RForearm.Morph = new Vector3(fore);

        var torsoWidthScaleVector = new Vector3(cs, 0, 0.5f * cs);
        var _morph = new Vector3(0.3f * ws, 0, 0.2f * ws);

        _character.Chest.Morph = new Vector3(torsoWidthScaleSh) + torsoWidthScaleVector;
        _character.MiddleSpine.Morph = new Vector3(torsoWidthScaleSh) + 0.5f * torsoWidthScaleVector + 0.5f * _morph;
        _character.LowerSpine.Morph = new Vector3(torsoWidthScaleSh) + _morph;

        _character.Neck.Morph = 0.3f * new Vector3(0.5f * torsoWidthScaleSh, 0.5f * torsoWidthScaleSh, torsoWidthScaleSh);

        this._character.Head.LocalScale =
        _head_twin.LocalScale = new Vector3(appearance.HeadSizeScale);

        // The twin bones copy the main spine morphs, so these lines must stay after the main
        // values are set.
        _lower_spine_twin.Morph = _character.LowerSpine.Morph;
        _middle_spine_twin.Morph = _character.MiddleSpine.Morph;
        _chest_twin.Morph = _character.Chest.Morph;

        var hipm = new Vector3(hips);
        if(appearance.Gender == Gender.Female)
        {
            if(appearance.BodyMassIndex>0)
            {
                hipm *= (1+appearance.BodyMassIndex * 3.0f);
            }
            hipm.X *= 0.3f;

            // Uses the current Offset rather than DefaultOffset, scaled by hips * 20; males get no
            // pelvis ExtraOffset here.
            _pelvis.ExtraOffset = _pelvis.Offset * hips * 20.0f;
            _pelvis_twin.ExtraOffset = _pelvis_twin.Offset * hips * 20.0f;
        }
        else
        {
            // Males scale hipm by 4 and halve X, where females use the BodyMassIndex factor and
            // 0.3 on X.
            hipm*=4.0f;
            hipm.X *= 0.5f;
        }

        _character.Root.Morph = new Vector3(torsoWidthScaleSh) + 0.5f * _morph + 0.5f * hipm;
        _pelvis.Morph = new Vector3(torsoWidthScaleSh) + hipm;
        _pelvis_twin.Morph = _pelvis.Morph;
        _waist.Morph = new Vector3(torsoWidthScaleSh) + 0.1f * hipm;
        _waist_twin.Morph = _waist.Morph;

        float bufg = torsoWidthScaleSh * 0.7f + 0.3f * (hips);
        _character.LThigh.Morph = _character.RThigh.Morph = new Vector3(bufg);
        _character.LThigh.LocalScale = _character.RThigh.LocalScale = new Vector3(1.0f, appearance.LegsLengthScale, 1.0f);
        
        // Example: torsoWidthScaleSh 0.0117 and a larger bufg give 0.0117 * 20 + 1, about 1.23,
        // for shin X and Z.
        float leg_scale = Math.Min(torsoWidthScaleSh, bufg)*20 + 1;
        _character.LShin.LocalScale = _character.RShin.LocalScale = new Vector3(leg_scale, appearance.LegsLengthScale, leg_scale);

        // The arm scales use GetBoneScale12 and GetBoneScale13 directly, not as ratios to
        // Stretched.
        _character.LShoulder.LocalScale =
        _character.RShoulder.LocalScale = new Vector3(scale.GetBoneScale12() * appearance.ArmsLengthScale, 1.0f, 1.0f);

        _character.LForearm.LocalScale =
        _character.RForearm.LocalScale = new Vector3(scale.GetBoneScale13() * appearance.ArmsLengthScale, 1.0f, 1.0f);

        Vector3 feetScales = new Vector3(appearance.FeetSizeScale);

        _character.RFoot.LocalScale =
        _character.LFoot.LocalScale = feetScales;

        _character.RToe.LocalScale =
        _character.LToe.LocalScale = feetScales;
    }

    /// <summary>
    /// Maps 0 to 0 and grows exponentially: 1 gives about 0.034 and -1 about -0.013.
    /// </summary>
    private static float BmiScale(float BodyMassIndex)
    {
        return ((float)Math.Exp(BodyMassIndex) - 1) * 0.02f;
    }

    private static float NormalScale(float Any)
    {
        return Any * 0.02f;
    }

    private void RecalculateMatrices()
    {
        // Slots are keyed by GetDepth(), and each bone reads the slot at its parent's depth, so a
        // parent must be processed earlier in this loop than its children.
        for (int i = 0; i < _character.Bones.Count; i++)
        {
            this.CalculateModelData(_character.Bones[i]);
            this.CalculateFromATpose(_character.Bones[i]);
        }
    }

    private void CalculateModelData(Bone3D bone)
    {
        var tr = SharpDX.Matrix.Translation(bone.DefaultOffset);
        SharpDX.Matrix parent;
        // A root bone hangs off DefaultBindPoseTranslation.
        if (bone.Parent == null)
        {
            parent = SharpDX.Matrix.Translation(_character.DefaultBindPoseTranslation);
        }
        else
        {
            parent = this.ModelData[bone.Parent.GetDepth()];
        }

        // SharpDX multiplies row vectors, so the local translation applies first and the parent
        // matrix after it.
        this.ModelData[bone.GetDepth()] = tr * parent;
        this.InvModelData[bone.GetDepth()] = SharpDX.Matrix.Invert(this.ModelData[bone.GetDepth()]);
    }

    private void CalculateFromATpose(Bone3D bone)
    {
        // Scaling applies before the two translations, so LocalScale shapes only this bone's
        // geometry, not its offset.
        var local = SharpDX.Matrix.Scaling(bone.LocalScale) * SharpDX.Matrix.Translation(bone.ExtraOffset) * SharpDX.Matrix.Translation(bone.ShapedOffset);

        SharpDX.Matrix parent, invParentScale;
        if (bone.Parent == null)
        {
            parent = SharpDX.Matrix.Translation(_character.DefaultBindPoseTranslation);
            invParentScale = SharpDX.Matrix.Identity;
        }
        else
        {
            parent = this.XBindPoses[bone.Parent.GetDepth()];
            // Undoes the parent's LocalScale, which the parent matrix starts with, so child
            // offsets and scales are not stretched. For example, a parent scale (2, 1, 1) turns a
            // child offset (1, 0, 0) into (0.5, 0, 0), and the parent matrix scales it back to (1,
            // 0, 0).
            invParentScale = SharpDX.Matrix.Scaling(Vector3.One / bone.Parent.LocalScale);
        }

        this.XBindPoses[bone.GetDepth()] = local * invParentScale * parent;
        // Takes a rest model-space point into the bone's default frame, then out through the
        // shaped bind pose.
        this.SkinMatrices[bone.GetDepth()] = this.InvModelData[bone.GetDepth()] * this.XBindPoses[bone.GetDepth()];
    }

    private void RecalculateModelTransform(float characterHeight)
    {
        float result_scale;

        // The same Y is subtracted from both samples, so it cancels in shaped_height and only
        // affects the translations.
        Vector3 atShaped = _character.DefaultBindPoseTranslation;

        float 

            atpose = this.SampleVertex(_highestIndex).Position.Y - atShaped.Y,

            tpose = this.SampleVertex(_lowestIndex).Position.Y - atShaped.Y;

        float shaped_height = atpose - tpose;

        // Assumes the two sampled vertices differ in Y. Example: a characterHeight of 1.8 over a
        // shaped_height of 0.9 gives a scale of 2.
        result_scale = characterHeight / shaped_height;

        var ts = _character.DefaultBindPoseTranslation;
        ts.Y = -tpose;

        var tsc = _character.DefaultBindPoseTranslation;
        tsc.Y = -tpose * result_scale;

        _character.ShapedBindPoseTranslation = ts;
        _character.ShapedTPoseOffset = ts;
        _character.ShapedHeight = shaped_height;
        _character.Scale = result_scale;
        _character.Height = characterHeight;
        _character.BindPoseTranslation = tsc;

        _character.TPose.Translation = tsc;

        // A vertex Y maps to (Y - DefaultBindPoseTranslation.Y - tpose) * scale. That is 0 for the
        // lowest sampled vertex and characterHeight for the highest, while X and Z are scaled
        // about the default bind translation.
        _model_transform = SharpDX.Matrix.Translation(-_character.DefaultBindPoseTranslation)
            * SharpDX.Matrix.Scaling(result_scale)
            * SharpDX.Matrix.Translation(tsc);
    }

    /// <summary>
    /// Skins one rest vertex by linearly blending four weighted SkinMatrices, then pushes the
    /// position along the new unit normal by each bone's Morph, component-wise.
    /// </summary>
    public SkinnedVertex SampleVertex(int index)
    {
        var mark = _characterNmarks[index];

        // Bone indices are stored as floats and truncated to int.
        var indiciesOrder = new int[] { (int)(float)mark.Tangent.X, (int)(float)mark.Tangent.Y, (int)(float)mark.Tangent.Z, (int)(float)mark.Tangent.W };

        var weights = new float[] { (float)mark.Binormal.X, (float)mark.Binormal.Y, (float)mark.Binormal.Z, (float)mark.Binormal.W };

        Vector3 p = mark.Position;
        Vector3 n = mark.Normal;

        SharpDX.Matrix mtx = SharpDX.Matrix.Zero;
        for (int i = 0; i < 4; i++)
        {
            mtx = mtx + weights[i] * this.SkinMatrices[indiciesOrder[i]];
        }

        p = Vector3.TransformCoordinate(p, mtx);
        n = Vector3.TransformNormal(n, mtx);
        n.Normalize();

        for (int i = 0; i < 4; i++)
        {
            // Example: full weight on a bone with Morph (0.1, 0, 0.1) and normal (1, 0, 0) moves
            // the point 0.1 in X; a smaller weight shrinks the push in proportion.
            p += weights[i] * n * _character.Bones[indiciesOrder[i]].Morph;
        }

        SkinnedVertex res; res.Position = p; res.Normal = n;
        return res;
    }

    public struct SkinnedVertex
    {
        public SharpDX.Vector3 Position;

        public SharpDX.Vector3 Normal;
    }
}
