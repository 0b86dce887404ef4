/*
 * Approximates a posed, clothed character mesh with GaussianObject primitives, each tagged with a
 * bone id and a body part, and then groups them into a two-level cluster tree. BuildCharacter
 * first indexes the source's vertex states and triangles by bone. It then fits Gaussians to plane
 * cross-sections of the left leg and left arm, copies those across X = 0 onto mirror bones, and
 * adds head, neck and torso Gaussians. Feet and torso come from nested strategy classes chosen by
 * ClothingFit and OutlineStyle; these reach back into the builder through BuildContext. Every
 * helper reads the character, appearance and per-bone lookups stored by BuildCharacter, and every
 * step appends to the one segments list that BuildClusters consumes. The coverage value sets how
 * much neighboring Gaussians overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;

internal sealed class OutlineBuilder : ICharacterBuilder
{
    /// <summary>
    /// Supplies the vertex states (GetBones), the triangle index triplets (GetClothing), texture
    /// color sampling and the appearance hook; every geometric query below goes through it.
    /// </summary>
    private readonly ICharacterSource source;
    private Character3D character;
    private ActorAppearance appearance;
    private bool colorsSet;
    /// <summary>
    /// Maps a bone id, the Id carried by each vertex state and compared against GetDepth() values,
    /// to the positions of that bone's vertices in GetBones(). BuildCharacter rebuilds it on each
    /// call.
    /// </summary>
    private IReadOnlyDictionary<int, IReadOnlyList<int>> jointIndicesByBone;
    /// <summary>
    /// For each bone id, every clothing triangle with at least one vertex of that bone. A triangle
    /// whose corners belong to two bones is listed under both.
    /// </summary>
    private IReadOnlyDictionary<int, IReadOnlyList<Triplet>> trianglesByBone;
    /// <summary>
    /// Overlap fraction in [0, 1]. SpacePoints spaces neighbors of radius r (2 - coverage)·r apart,
    /// so 0 makes them touch and 1 puts centers one radius apart. The same value is handed to the
    /// foot and torso builders as their thickness.
    /// </summary>
    private float coverage;
    /// <summary>
    /// Selects the torso builder in BuildTorso and the way torso segments are split in
    /// BuildSegmentTree.
    /// </summary>
    private OutlineStyle style;
    /// <summary>
    /// Number of Gaussians per torso row when the Lines style is used; it feeds
    /// LinesBuilder.GetRowRadius.
    /// </summary>
    private int lineCount;
    /// <summary>
    /// Selects ToeBuilder for ClothingFit.Even and AnkleBuilder for ClothingFit.Lines; any other
    /// value makes BuildFoot throw.
    /// </summary>
    private ClothingFit mode;
    /// <summary>
    /// Gates both the foot pass in BuildLegs and the hand pass in BuildArms.
    /// </summary>
    private bool isEnabled;
    /// <summary>
    /// Passed to the cluster builder as its radius scale in BuildSegmentTree.
    /// </summary>
    private float width;
    /// <summary>
    /// Every Gaussian produced during a build, appended in build order. MirrorSegments relies on
    /// that order, and BuildCharacter clears the list at the start of each build.
    /// </summary>
    private readonly List<ShapeSegment> segments = new List<ShapeSegment>();

    public OutlineBuilder(ICharacterSource source)
    {
        this.source = source;
        // Defaults go through the setters, so the coverage range check also applies to the initial
        // value.
        SetCoverage(0.5f);
        SetStyle(OutlineStyle.Lines);
        SetLineCount(3);
        SetMode(ClothingFit.Even);
        SetWidth(1.5f);
        SetIsEnabled(true);
    }

    public float GetCoverage()
    {
        return coverage;
    }

    public void SetCoverage(float overlap)
    {
        // Values outside [0, 1] would make (2 - coverage) leave [1, 2] and break the spacing
        // arithmetic in SpacePoints and the torso builders.
        if (overlap < 0f || 1f < overlap)
        {
            throw new ArgumentOutOfRangeException("overlap");
        }
        coverage = overlap;
    }

    public OutlineStyle GetStyle()
    {
        return style;
    }

    public void SetStyle(OutlineStyle newStyle)
    {
        style = newStyle;
    }

    public int GetLineCount()
    {
        return lineCount;
    }

    public void SetLineCount(int newDensity)
    {
        lineCount = newDensity;
    }

    public ClothingFit GetMode()
    {
        return mode;
    }

    public void SetMode(ClothingFit fit)
    {
        mode = fit;
    }

    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    public void SetIsEnabled(bool b)
    {
        isEnabled = b;
    }

    public float GetWidth()
    {
        return width;
    }

    public void SetWidth(float v)
    {
        width = v;
    }

    /// <summary>
    /// Stores the pose and appearance, builds the per-bone lookups, regenerates all segments and
    /// returns them clustered, together with RecolorLevels as the callback that later recolors
    /// them.
    /// </summary>
    public ExpansionLevels BuildCharacter(Character3D pose, ActorAppearance appearance)
    {
        character = pose;
        this.appearance = appearance;
        colorsSet = !appearance.ColorsNotSet;
        // The appearance reaches the source before the skeleton check and before any SampleColor
        // call made during segment building.
        source.ApplyAppearance(appearance);
        // The pose and appearance fields are already replaced when this throws, so a failed call
        // leaves them pointing at the rejected input.
        if (!source.CanAnimate(pose))
        {
            throw new ArgumentOutOfRangeException(nameof(pose), "Calibration information cannot be set to the current skeleton");
        }
        // Pairs each vertex's bone Id with its position in GetBones(), groups by Id and keeps the
        // positions in their original order. For example, Ids [3, 3, 5] give {3: [0, 1], 5: [2]}.
        jointIndicesByBone = source.GetBones()
            .Select((JointState2 joint, int index) => new Pair11<int, int>(joint.Id, index))
            .GroupBy((Pair11<int, int> pair) => pair.First())
            .ToDictionary((IGrouping<int, Pair11<int, int>> g) => g.Key, (IGrouping<int, Pair11<int, int>> g) => (IReadOnlyList<int>)g.Select((Pair11<int, int> pair) => pair.Second()).ToList());
        // Depends on the dictionary built just above; each entry is filled by scanning all
        // clothing triangles for that bone's vertex indices.
        trianglesByBone = jointIndicesByBone.ToDictionary((KeyValuePair<int, IReadOnlyList<int>> kv) => kv.Key, (KeyValuePair<int, IReadOnlyList<int>> kv) => GetTrianglesForGroup(kv));
        // Without this, a second BuildCharacter call would keep the previous build's segments and
        // cluster them again.
        segments.Clear();
        BuildSegments();
        // BuildClusters reads the segments list filled by BuildSegments, so this call has to
        // follow it.
        return new ExpansionLevels(BuildClusters(), RecolorLevels);
    }

    /// <summary>
    /// Order matters. Legs and arms, with their feet and hands, are built before MirrorSegments so
    /// they are copied to the right side. Head, neck and torso come after, so they are not
    /// duplicated; the torso builders add their own mirror copies where needed.
    /// </summary>
    private void BuildSegments()
    {
        BuildLegs();
        BuildArms();
        MirrorSegments();
        BuildHead();
        BuildNeck();
        BuildTorso();
    }

    private void BuildLegs()
    {
        Vector3 thigh = BoneHierarchyExtensions.WorldPosition(character.LThigh);
        Vector3 shin = BoneHierarchyExtensions.WorldPosition(character.LShin);
        Vector3 foot = BoneHierarchyExtensions.WorldPosition(character.LFoot);
        Vector3 toe = BoneHierarchyExtensions.WorldPosition(character.LToe);
        // Cross-section plane through the shin joint, perpendicular to the shin-to-foot direction,
        // so it cuts the leg at the knee.
        Plane plane = new Plane(shin, Vector3.Normalize(foot - shin));
        GaussianObject? kneeFit = FitSlice(plane, character.LShin.GetDepth(), appearance.PantsColor, null);
        // Falls back to the thigh bone's triangles when the shin bone yields no pants-colored fit.
        // Value throws InvalidOperationException when both fits fail.
        GaussianObject knee = (kneeFit ?? FitSlice(plane, character.LThigh.GetDepth(), appearance.PantsColor, null)).Value;
        segments.Add(new ShapeSegment(knee, character.LShin.GetDepth(), BodyPart.Leggings));
        // Both runs start just clear of the knee Gaussian, one on each side, so the knee must be
        // fitted first.
        BuildShin(shin, foot, toe, knee);
        BuildThigh(shin, thigh, knee);
        if (GetIsEnabled())
        {
            BuildFoot();
        }
    }

    private void BuildShin(Vector3 shin0, Vector3 shin1, Vector3 toe1, GaussianObject knee)
    {
        // Bisects from the shin joint toward a point one shin-to-foot length past the foot joint.
        // Only crossings on the shin bone, in pants color and at or above the toe joint's height
        // count, so the result is the lowest point the pants still cover.
        int boneId = character.LShin.GetDepth();
        Color pantsColor = appearance.PantsColor;
        Vector3 end = FindBoundary(shin0, 2f * shin1 - shin0, boneId, (JointState2 p) => p.Id == boneId && source.SampleColor(p.Uv) == pantsColor && p.Position.Y >= toe1.Y, 0.4f);
        Vector3 direction = Vector3.Normalize(shin1 - shin0);
        // Starts past the knee: the knee center is projected onto the shin axis and then moved (1
        // - coverage/2) knee radii down. With coverage 0.5 and radius 4 the run starts 3 units
        // below the projection.
        Vector3 position = shin0 + (Vector3.Dot(knee.Position - shin0, direction) + knee.Radius * (1f - GetCoverage() / 2f)) * direction;
        AddLineSegments(position, end, boneId, BodyPart.Leggings);
    }

    /// <summary>
    /// The caller passes the shin joint as thigh0 and the thigh joint as thigh1, so direction
    /// points from the knee up toward the hip.
    /// </summary>
    private void BuildThigh(Vector3 thigh0, Vector3 thigh1, GaussianObject leggings)
    {
        int boneId = character.LThigh.GetDepth();
        Color pantsColor = appearance.PantsColor;
        Vector3 direction = Vector3.Normalize(thigh1 - thigh0);
        // Searches from the knee toward the thigh joint for the farthest plane where pants color
        // still makes up at least half of the crossings.
        Vector3 boundary = FindColorBoundary(thigh0, thigh1, boneId, pantsColor, 0.5f);
        Plane plane = new Plane(boundary, direction);
        GaussianObject? fit = FitSlice(plane, boneId, pantsColor, null);
        // Value throws InvalidOperationException when no pants-colored crossing exists at the
        // boundary.
        float radius = fit.Value.Radius;
        // Moves back toward the knee by (0.5 - coverage/2)·radius. With coverage 0.5 and radius 6
        // that is 1.5 units.
        Vector3 position = boundary + (GetCoverage() / 2f - 0.5f) * radius * direction;
        plane = new Plane(position, direction);
        // Refits keeping only crossings whose Velocity has a positive X component; Value throws if
        // none pass.
        fit = FitSlice(plane, boneId, pantsColor, (JointState2 p) => Vector3.Dot(p.Velocity, Vector3.UnitX) > 0f);
        GaussianObject hip = fit.Value;
        segments.Add(new ShapeSegment(hip, boneId, BodyPart.Leggings));
        // The run starts (1 - coverage/2) knee radii above the knee center's projection and ends
        // the same fraction of the hip radius below the hip center's projection.
        Vector3 position2 = thigh0 + (Vector3.Dot(leggings.Position - thigh0, direction) + leggings.Radius * (1f - GetCoverage() / 2f)) * direction;
        Vector3 position3 = thigh1 + (Vector3.Dot(hip.Position - thigh1, direction) - hip.Radius * (1f - GetCoverage() / 2f)) * direction;
        AddLineSegments(position2, position3, boneId, BodyPart.Leggings);
    }

    /// <summary>
    /// Runs inside BuildLegs, before MirrorSegments, so the shoe Gaussians added by either builder
    /// are later copied to the right foot.
    /// </summary>
    private void BuildFoot()
    {
        BuildContext context = new BuildContext(this);
        ClothingFit clothingFit = GetMode();
        IFootBuilder builder;
        switch (clothingFit)
        {
            case ClothingFit.Even:
                builder = new ToeBuilder(context);
                break;
            case ClothingFit.Lines:
                builder = new AnkleBuilder(context);
                break;
            default:
                throw new InvalidOperationException("Unknown [clothing inflation] mode");
        }
        // The coverage value is reused as the foot builder's thickness, so feet follow the same
        // overlap rule as the limbs.
        builder.SetThickness(GetCoverage());
        builder.Build(character);
    }

    /// <summary>
    /// The elbow is the LForearm joint position and the wrist is the LHand joint position.
    /// </summary>
    private void BuildArms()
    {
        Vector3 shoulder = BoneHierarchyExtensions.WorldPosition(character.LShoulder);
        Vector3 elbow = BoneHierarchyExtensions.WorldPosition(character.LForearm);
        Vector3 wrist = BoneHierarchyExtensions.WorldPosition(character.LHand);
        GaussianObject? shoulderFit = FitShoulder(shoulder);
        GaussianObject? elbowFit = FitElbow(shoulder, elbow, wrist);
        // The upper arm needs the shoulder cap as its start. The forearm is always built, starting
        // at the elbow joint itself when the elbow fit failed.
        if (shoulderFit.HasValue)
        {
            BuildUpperArm(shoulder, elbow, shoulderFit.Value, elbowFit);
        }
        BuildForearm(elbow, wrist, elbowFit);
        if (GetIsEnabled())
        {
            BuildHand(elbow, wrist);
        }
    }

    /// <summary>
    /// Cuts with the plane through the shoulder perpendicular to X and keeps only shirt-colored
    /// crossings above the shoulder joint, which gives a cap over the shoulder. It adds a segment
    /// only on success.
    /// </summary>
    private GaussianObject? FitShoulder(Vector3 shoulder)
    {
        int boneId = character.LShoulder.GetDepth();
        Plane plane = new Plane(shoulder, Vector3.UnitX);
        GaussianObject? gaussianObject = FitSlice(plane, boneId, appearance.ShirtColor, (JointState2 p) => p.Position.Y > shoulder.Y);
        if (gaussianObject.HasValue)
        {
            segments.Add(new ShapeSegment(gaussianObject.Value, boneId, BodyPart.UpperBody));
        }
        return gaussianObject;
    }

    /// <summary>
    /// The caller passes the elbow position as upperarm and the wrist position as forearm.
    /// </summary>
    private GaussianObject? FitElbow(Vector3 shoulder, Vector3 upperarm, Vector3 forearm)
    {
        int forearmId = character.LForearm.GetDepth();
        int shoulderId = character.LShoulder.GetDepth();
        Color armsColor = appearance.ArmsColor;
        Plane plane = new Plane(upperarm, Vector3.Normalize(forearm - upperarm));
        GaussianObject? gaussianObject = FitSlice(plane, forearmId, armsColor, null);
        // The forearm bone is tried first; the shoulder bone's triangles are the fallback when the
        // forearm slice finds no arm-colored crossings.
        GaussianObject? elbowFit = gaussianObject ?? FitSlice(plane, shoulderId, armsColor, null);
        if (elbowFit.HasValue)
        {
            // Probe distance on each side of the elbow. With coverage 0.5 and radius 4 the probes
            // sit 2 units toward the wrist and 2 units toward the shoulder.
            float offset = (1f - GetCoverage()) * elbowFit.Value.Radius;
            plane = new Plane(upperarm + offset * plane.Normal, plane.Normal);
            GaussianObject? lowerFit = FitSlice(plane, forearmId, armsColor, null);
            Vector3 direction = Vector3.Normalize(shoulder - upperarm);
            plane = new Plane(upperarm + offset * direction, direction);
            GaussianObject? upperFit = FitSlice(plane, shoulderId, armsColor, null);
            // The elbow Gaussian is kept only if arm-colored cross-sections exist on both probes:
            // forearm bone on the wrist side, shoulder bone on the shoulder side. Otherwise null
            // is returned and nothing is added.
            if (!lowerFit.HasValue || !upperFit.HasValue)
            {
                elbowFit = null;
            }
            else
            {
                // Tagged with the forearm bone id, so MirrorSegments copies it to that bone's
                // mirror.
                segments.Add(new ShapeSegment(elbowFit.Value, forearmId, BodyPart.UpperArms));
            }
        }
        return elbowFit;
    }

    private void BuildUpperArm(Vector3 a, Vector3 b, GaussianObject aShoulderJoint, GaussianObject? upperFirstSphere)
    {
        int boneId = character.LShoulder.GetDepth();
        Color shirtColor = appearance.ShirtColor;
        Vector3 direction = Vector3.Normalize(b - a);
        // Starts (1 - coverage/2) shoulder radii past the shoulder center's projection onto the
        // shoulder-to-elbow axis.
        Vector3 position = a + (Vector3.Dot(aShoulderJoint.Position - a, direction) + aShoulderJoint.Radius * (1f - GetCoverage() / 2f)) * direction;
        Vector3 value;
        if (!upperFirstSphere.HasValue)
        {
            value = b;
        }
        else
        {
            // The factor (coverage/2 - 1) is negative, so the run stops (1 - coverage/2) elbow
            // radii short of the elbow joint; BuildForearm starts the same distance past it.
            value = b + (GetCoverage() / 2f - 1f) * upperFirstSphere.Value.Radius * direction;
        }
        // With the default clothing model the whole upper arm is one UpperBody run. Otherwise it
        // is split where shirt color stops along the bone: shirt-colored up to the sleeve,
        // UpperArms after it.
        if (appearance.ClothingModel == default(ClothingModel))
        {
            AddLineSegments(position, value, boneId, BodyPart.UpperBody);
            return;
        }
        Vector3 sleeve = FindColorBoundary(a, b, boneId, shirtColor, 0.5f);
        AddLineSegments(position, sleeve, boneId, BodyPart.UpperBody);
        AddLineSegments(sleeve, value, boneId, BodyPart.UpperArms);
    }

    private void BuildForearm(Vector3 positionE, Vector3 positionW, GaussianObject? upperFirstSphere)
    {
        int boneId = character.LForearm.GetDepth();
        Color armsColor = appearance.ArmsColor;
        Vector3 direction = Vector3.Normalize(positionW - positionE);
        // The cuff is the farthest point from the elbow where arms color still holds at least half
        // of the crossings. The elbow-to-cuff part is tagged UpperArms and the cuff-to-wrist part
        // LowerArms.
        Vector3 cuff = FindColorBoundary(positionE, positionW, boneId, armsColor, 0.5f);
        Vector3 value;
        if (!upperFirstSphere.HasValue)
        {
            value = positionE;
        }
        else
        {
            value = positionE + (1f - GetCoverage() / 2f) * upperFirstSphere.Value.Radius * direction;
        }
        AddLineSegments(value, cuff, boneId, BodyPart.UpperArms);
        AddLineSegments(cuff, positionW, boneId, BodyPart.LowerArms);
    }

    private void BuildHand(Vector3 positionE, Vector3 positionW)
    {
        int boneId = character.LHand.GetDepth();
        Color handsColor = appearance.HandsColor;
        // Searches from the wrist toward a point one forearm length beyond it, counting only
        // crossings on the hand bone, so the tip is where the hand mesh ends.
        Vector3 tip = FindBoundary(positionW, 2f * positionW - positionE, boneId, (JointState2 p) => p.Id == boneId, 0.5f);
        Vector3 start = positionW;
        if (appearance.ClothingModel != ClothingModel.TShirt)
        {
            // For clothing models other than TShirt, the start moves from the wrist to the point
            // nearest the wrist where hands color still dominates, searching back from the tip.
            start = FindColorBoundary(tip, positionW, boneId, handsColor, 0.5f);
        }
        AddLineSegments(start, tip, boneId, BodyPart.LowerArms);
    }

    private void BuildHead()
    {
        int boneId = character.Head.GetDepth();
        // A head bone without vertices produces neither head nor hair Gaussians.
        if (!jointIndicesByBone.TryGetValue(boneId, out IReadOnlyList<int> indices))
        {
            return;
        }
        IEnumerable<JointState2> joints = indices.Select((int index) => source.GetBones()[index]);
        // The fit uses rays from every head-bone vertex with no color filter; HeadColor only
        // becomes the Gaussian's color.
        GaussianObject? gaussianObject = FitRays(joints, appearance.HeadColor, null);
        if (!gaussianObject.HasValue)
        {
            return;
        }
        GaussianObject head = gaussianObject.Value;
        // Shifts the head center forward along Z by 5% of its radius.
        head.Position += 0.05f * head.Radius * Vector3.UnitZ;
        // When hair and skin colors differ, a hair copy is raised 7.5% of the radius along
        // normalized (0, 1, -1) and given that normal, while the head gets the opposite normal.
        // The hair is added before the head.
        if (appearance.HairColor != appearance.HeadColor)
        {
            GaussianObject hair = head;
            Vector3 normal = Vector3.Normalize(new Vector3(0f, 1f, -1f));
            hair.Position += 0.075f * hair.Radius * normal;
            hair.Normal = normal;
            hair.Color = appearance.HairColor;
            segments.Add(new ShapeSegment(hair, boneId, BodyPart.Hair));
            head.Normal = -normal;
        }
        segments.Add(new ShapeSegment(head, boneId, BodyPart.Head));
    }

    private void BuildNeck()
    {
        int boneId = character.Neck.GetDepth();
        Color skinColor = appearance.HeadColor;
        Vector3 neck = BoneHierarchyExtensions.WorldPosition(character.Neck);
        Vector3 head = BoneHierarchyExtensions.WorldPosition(character.Head);
        // Both boundaries are searched outward from the neck-head midpoint, one toward each joint,
        // counting only skin-colored crossings on the neck bone. The slice is then fitted halfway
        // between them.
        Vector3 upper = FindBoundary(0.5f * (neck + head), head, boneId, (JointState2 p) => p.Id == boneId && source.SampleColor(p.Uv) == skinColor, 0.5f);
        Vector3 lower = FindBoundary(0.5f * (neck + head), neck, boneId, (JointState2 p) => p.Id == boneId && source.SampleColor(p.Uv) == skinColor, 0.5f);
        Plane plane = new Plane(0.5f * (upper + lower), Vector3.Normalize(head - neck));
        GaussianObject? gaussianObject = FitSlice(plane, boneId, skinColor, null);
        if (gaussianObject.HasValue)
        {
            // Tagged as Head, so it takes HeadColor on recolor.
            segments.Add(new ShapeSegment(gaussianObject.Value, boneId, BodyPart.Head));
        }
    }

    /// <summary>
    /// Runs after MirrorSegments, so the torso builder's segments are not copied by that pass;
    /// builders that need mirrored halves call AddMirroredSegment themselves.
    /// </summary>
    private void BuildTorso()
    {
        BuildContext context = new BuildContext(this);
        OutlineStyle outlineStyle = GetStyle();
        IOutlineBuilder builder;
        switch (outlineStyle)
        {
            case OutlineStyle.Ellipses:
                builder = new EllipsesBuilder(context);
                break;
            case OutlineStyle.Lines:
                {
                    LinesBuilder lines = new LinesBuilder(context);
                    // Only the Lines builder takes a per-row count; the other styles ignore
                    // lineCount.
                    lines.SetLineCountValue(GetLineCount());
                    builder = lines;
                    break;
                }
            case OutlineStyle.BigMiddle:
                builder = new BigMiddleBuilder(context);
                break;
            default:
                throw new NotImplementedException("Not supported separation mode:" + GetStyle().ToString() + "!");
        }
        builder.SetThickness(GetCoverage());
        builder.Render(character);
    }

    private void MirrorSegments()
    {
        // The count is captured once, so copies appended during the loop are not revisited and
        // mirrored a second time.
        for (int count = segments.Count, i = 0; i < count; i++)
        {
            // The stored bone id indexes character.Bones. Segments on a bone with no mirror, such
            // as a center bone, are not copied.
            Bone3D bone3D = BoneHierarchyExtensions.GetMirrorBone(character.Bones[segments[i].GetIndex()]);
            if (bone3D != null)
            {
                GaussianObject gaussianObject = segments[i].GetGaussian();
                // Mirroring negates X of both position and normal, reflecting across the plane X =
                // 0.
                gaussianObject.Position.X = 0f - gaussianObject.Position.X;
                gaussianObject.Normal.X = 0f - gaussianObject.Normal.X;
                segments.Add(new ShapeSegment(gaussianObject, bone3D.GetDepth(), segments[i].GetPartKind()));
            }
        }
    }

    /// <summary>
    /// Unlike MirrorSegments, the copy keeps the original bone id; the torso builders use it for
    /// side Gaussians whose bone has no separate mirror.
    /// </summary>
    private void AddMirroredSegment(ShapeSegment segment)
    {
        GaussianObject gaussianObject = segment.GetGaussian();
        gaussianObject.Position.X = 0f - gaussianObject.Position.X;
        gaussianObject.Normal.X = 0f - gaussianObject.Normal.X;
        segments.Add(new ShapeSegment(gaussianObject, segment.GetIndex(), segment.GetPartKind()));
    }

    private Vector3 FindColorBoundary(Vector3 firstPoint, Vector3 secondPoint, int targetId, Color color, float threshold)
    {
        // The predicate checks only color, not the crossing's bone Id, so crossings from
        // neighboring bones on shared triangles count too.
        return FindBoundary(firstPoint, secondPoint, targetId, (JointState2 p) => source.SampleColor(p.Uv) == color, threshold);
    }

    /// <summary>
    /// Bisects along firstPoint→secondPoint for the farthest plane, perpendicular to the segment,
    /// whose crossings satisfy the predicate. firstPoint is assumed to pass and is returned when
    /// the bone has no triangles. The far end is tested first, and if it passes it is returned at
    /// once.
    /// </summary>
    private Vector3 FindBoundary(Vector3 firstPoint, Vector3 secondPoint, int targetId, Predicate<JointState2> predicate, float threshold)
    {
        if (!trianglesByBone.TryGetValue(targetId, out IReadOnlyList<Triplet> triangles))
        {
            return firstPoint;
        }
        Vector3 delta = secondPoint - firstPoint;
        float length = delta.Length();
        Vector3 normal = 1f / length * delta;
        float inside = 0f;
        float outside = 1f;
        float current = 1f;
        do
        {
            // The plane passes through the point at fraction current along the segment and faces
            // along it.
            Plane plane = new Plane(current * secondPoint + (1f - current) * firstPoint, normal);
            List<JointState2> hits = triangles.SelectMany((Triplet t) => IntersectTriangle(plane, t)).ToList();
            int matching = hits.Count((JointState2 p) => predicate(p));
            // A plane passes only with at least one matching crossing that makes up at least
            // threshold of all crossings; with threshold 0.5, three of five crossings pass and two
            // of five fail.
            if (matching > 0 && matching >= hits.Count * threshold)
            {
                inside = current;
            }
            else
            {
                outside = current;
            }
            current = (outside + inside) / 2f;
        }
        while ((outside - inside) * length >= 0.001f);
        return inside * secondPoint + (1f - inside) * firstPoint;
    }

    /// <summary>
    /// Fills the straight run between two points with Gaussians on one bone. The middle
    /// cross-section fixes the spacing radius, then every sample point is refitted, so individual
    /// radii vary. Zero-length runs, a failed middle fit or failed point fits add nothing.
    /// </summary>
    private void AddLineSegments(Vector3 firstPoint, Vector3 secondPoint, int boneId, BodyPart part)
    {
        // The color comes from the appearance via the part, so only crossings in that part's color
        // are fitted.
        Color color = GetPartColor(part);
        Vector3 direction = Vector3.Normalize(secondPoint - firstPoint);
        if (MathUtil.IsZero(Vector3.Distance(firstPoint, secondPoint)))
        {
            return;
        }
        Plane plane = new Plane(0.5f * (firstPoint + secondPoint), direction);
        GaussianObject? middle = FitSlice(plane, boneId, color, null);
        if (!middle.HasValue)
        {
            return;
        }
        // Spacing uses the middle slice's radius for the whole run.
        foreach (Vector3 point in SpacePoints(firstPoint, secondPoint, middle.Value.Radius))
        {
            plane = new Plane(point, direction);
            GaussianObject? fit = FitSlice(plane, boneId, color, null);
            if (fit.HasValue)
            {
                segments.Add(new ShapeSegment(fit.Value, boneId, part));
            }
        }
    }

    /// <summary>
    /// Cuts a bone's triangles with the plane and keeps crossings on that bone whose sampled color
    /// equals the given color exactly and that pass the optional filter. It returns null when the
    /// bone has no triangles, no crossing survives or the solver finds no center.
    /// </summary>
    private GaussianObject? FitSlice(Plane plane, int boneId, Color color, Predicate<JointState2> filter)
    {
        if (!trianglesByBone.TryGetValue(boneId, out IReadOnlyList<Triplet> triangles))
        {
            return null;
        }
        if (filter == null)
        {
            filter = (JointState2 p) => true;
        }
        List<JointState2> list = triangles.SelectMany((Triplet t) => IntersectTriangle(plane, t))
            .Where((JointState2 p) => p.Id == boneId && source.SampleColor(p.Uv) == color && filter(p))
            .ToList();
        if (list.Count == 0)
        {
            return null;
        }
        PlaneBasis basis = PlaneBasis.FromPlane(plane);
        // Each crossing becomes a 2D line in the plane, through the point and along its Velocity
        // projected into the plane; the least-squares meeting point of these lines is the center.
        Vector2? center2D = LineIntersector.SolveLeastSquares(list.Select((JointState2 p) => LineEquation.FromPointAndDirection(basis.ToPlaneCoords(p.Position), basis.ProjectToPlane(p.Velocity))).ToList());
        if (!center2D.HasValue)
        {
            return null;
        }
        Vector3 center = basis.ToWorldPoint(center2D.Value);
        // The radius is the mean distance from the center to the kept crossings; the normal stays
        // at its default.
        float radius = list.Average((JointState2 p) => Vector3.Distance(center, p.Position));
        return new GaussianObject
        {
            Position = center,
            Radius = radius,
            Color = color
        };
    }

    /// <summary>
    /// The 3D counterpart of FitSlice. Each point gives a ray along its Velocity, the least-squares
    /// meeting point is the center, and the mean distance to the ray origins is the radius. Color
    /// is only stored, not used to filter.
    /// </summary>
    private GaussianObject? FitRays(IEnumerable<JointState2> points, Color color, Predicate<JointState2> filter)
    {
        if (filter == null)
        {
            filter = (JointState2 p) => true;
        }
        List<Ray> list = points.Where((JointState2 p) => filter(p)).Select((JointState2 p) => new Ray(p.Position, p.Velocity)).ToList();
        if (list.Count == 0)
        {
            return null;
        }
        Vector3? center = LineIntersector.SolveLeastSquares(list);
        if (!center.HasValue)
        {
            return null;
        }
        float radius = list.Average((Ray r) => Vector3.Distance(center.Value, r.Position));
        return new GaussianObject
        {
            Position = center.Value,
            Radius = radius,
            Color = color
        };
    }

    /// <summary>
    /// Places count centers so that Gaussians of an adjusted radius step, spaced (2 -
    /// coverage)·step apart, exactly fill the run. The first and last centers sit half a spacing in
    /// from each end. Example: distance 10, radius 1, coverage 0.5 gives count round(6.67) = 7,
    /// step 0.952 and centers from 0.714 to 9.286, 1.429 apart.
    /// </summary>
    private IEnumerable<Vector3> SpacePoints(Vector3 start, Vector3 end, float radius)
    {
        float distance = Vector3.Distance(start, end);
        Vector3 direction = Vector3.Normalize(end - start);
        // Math.Round rounds halves to even, so 2.5 gives 2. When the run is shorter than half a
        // spacing the count is 0, the step division gives infinity and no point is produced.
        int count = (int)Math.Round(distance / (radius * (2f - GetCoverage())));
        float step = distance / (count * (2f - GetCoverage()));
        Vector3 point = start + (1f - GetCoverage() / 2f) * step * direction;
        for (int i = 0; i < count; i++)
        {
            yield return point;
            point += (2f - GetCoverage()) * step * direction;
        }
    }

    /// <summary>
    /// Returns the two points where the plane crosses the triangle, one after the other, or
    /// nothing. EstimateRadius relies on this pairing.
    /// </summary>
    private IEnumerable<JointState2> IntersectTriangle(Plane plane, Triplet triangle)
    {
        JointState2 first = source.GetBones()[triangle.First];
        JointState2 second = source.GetBones()[triangle.Second];
        JointState2 third = source.GetBones()[triangle.Third];
        PlaneSplit split = PlaneSplit.FromPlane(ref plane, ref first, ref second, ref third);
        if (split.IsValid)
        {
            yield return split.First;
            yield return split.Second;
        }
    }

    /// <summary>
    /// Returns the single ray hit on the triangle, if any.
    /// </summary>
    private IEnumerable<JointState2> IntersectTriangle(Ray ray, Triplet triangle)
    {
        JointState2 first = source.GetBones()[triangle.First];
        JointState2 second = source.GetBones()[triangle.Second];
        JointState2 third = source.GetBones()[triangle.Third];
        RayHit hit = RayHit.Intersect(ref ray, ref first, ref second, ref third);
        if (hit.IsHit)
        {
            yield return hit.Hit;
        }
    }

    /// <summary>
    /// Per-axis minimum and maximum of the positions. Enumerable.Min on an empty sequence throws,
    /// so callers check the count first.
    /// </summary>
    private static void GetBounds(IReadOnlyCollection<JointState2> joints, out Vector3 min, out Vector3 max)
    {
        min = new Vector3(joints.Min((JointState2 p) => p.Position.X), joints.Min((JointState2 p) => p.Position.Y), joints.Min((JointState2 p) => p.Position.Z));
        max = new Vector3(joints.Max((JointState2 p) => p.Position.X), joints.Max((JointState2 p) => p.Position.Y), joints.Max((JointState2 p) => p.Position.Z));
    }

    /// <summary>
    /// Groups the segment tree twice. The first pass uses chunks of about the cube root of the node
    /// count, the second about the square root of the first pass's result; for example, 216 nodes
    /// give chunk size 6, and a 36-entry first level gives 6 again.
    /// </summary>
    private IReadOnlyList<GaussianTreeNode> BuildClusters()
    {
        IReadOnlyCollection<GaussianTreeNode> nodes = BuildSegmentTree();
        ClusterBuilder builder = new ClusterBuilder();
        builder.SetHierarchical(true);
        builder.SetChunkSize((int)Math.Round(Math.Pow(nodes.Count, 1f / 3f)));
        List<GaussianTreeNode> level = builder.GroupClustersByBone(nodes, character).ToList();
        builder.SetChunkSize((int)Math.Round(Math.Pow(level.Count, 0.5)));
        return builder.GroupClustersByBone(level, character).ToList();
    }

    private IReadOnlyCollection<GaussianTreeNode> BuildSegmentTree()
    {
        // The four spine bones whose segments count as torso for padding and for the Ellipses
        // left/right split.
        int[] torsoBones = new int[4]
        {
            character.Root.GetDepth(),
            character.LowerSpine.GetDepth(),
            character.MiddleSpine.GetDepth(),
            character.Chest.GetDepth()
        };
        ClusterBuilder builder = new ClusterBuilder();
        builder.SetRadiusScale(GetWidth());
        // Chunk size is the fourth root rounded up; 300 segments give ceil(4.16) = 5.
        builder.SetChunkSize((int)Math.Ceiling(Math.Pow(segments.Count, 0.25)));
        // Padding is the mean radius of the torso segments. Average throws when there are none, so
        // a torso builder must have added at least one.
        builder.SetPadding(segments.Where((ShapeSegment s) => torsoBones.Contains(s.GetIndex())).Average((ShapeSegment s) => s.GetGaussian().Radius));
        switch (GetStyle())
        {
            // Limb, head and neck segments are grouped together, and torso segments are grouped
            // separately for positive and for negative X.
            case OutlineStyle.Ellipses:
                return builder.GroupClustersByBone(segments.Where((ShapeSegment s) => !torsoBones.Contains(s.GetIndex())), character)
                    .Concat(builder.GroupClustersByBone(segments.Where((ShapeSegment s) => torsoBones.Contains(s.GetIndex()) && s.GetGaussian().Position.X > 0f), character))
                    .Concat(builder.GroupClustersByBone(segments.Where((ShapeSegment s) => torsoBones.Contains(s.GetIndex()) && s.GetGaussian().Position.X < 0f), character))
                    .ToList();
            case OutlineStyle.Lines:
            case OutlineStyle.BigMiddle:
                return builder.GroupClustersByBone(segments, character).ToList();
            default:
                throw new NotSupportedException("Not supported separation mode:" + GetStyle().ToString() + "!");
        }
    }

    /// <summary>
    /// Maps a body part to its appearance color. It throws when the appearance reports
    /// ColorsNotSet, and for BodyPart.None or any unmapped value.
    /// </summary>
    private static Color GetPartColor(ActorAppearance appearance, BodyPart part)
    {
        if (appearance.ColorsNotSet)
        {
            throw new ArgumentOutOfRangeException(nameof(appearance), "Cannot accept the default color on Character");
        }
        return part switch
        {
            BodyPart.UpperBody => appearance.ShirtColor,
            BodyPart.UpperArms => appearance.ArmsColor,
            BodyPart.LowerArms => appearance.HandsColor,
            BodyPart.Leggings => appearance.PantsColor,
            BodyPart.Shoes => appearance.ShoesColor,
            BodyPart.ShoeSoles => appearance.ShoeSolesColor,
            BodyPart.Head => appearance.HeadColor,
            BodyPart.Hair => appearance.HairColor,
            _ => throw new ArgumentOutOfRangeException("Bone name is not supported currently"),
        };
    }

    private Color GetPartColor(BodyPart part)
    {
        return GetPartColor(appearance, part);
    }

    /// <summary>
    /// Callback stored in ExpansionLevels. It recolors only the ShapeSegment entries of the last
    /// level, using the part kind each one carries, so a new appearance can be applied without
    /// rebuilding geometry.
    /// </summary>
    private static void RecolorLevels(ActorAppearance appearance, ExpansionLevels levels)
    {
        foreach (ShapeSegment segment in levels.GetLastLevel().OfType<ShapeSegment>())
        {
            segment.SetColor(GetPartColor(appearance, segment.GetPartKind()));
        }
    }

    private IReadOnlyList<Triplet> GetTrianglesForGroup(KeyValuePair<int, IReadOnlyList<int>> group)
    {
        // Scans every clothing triangle once per bone and keeps those holding any of that bone's
        // vertex indices.
        return source.GetClothing().Where((Triplet t) => group.Value.Any((int i) => t.Contains(i))).ToList();
    }

    /// <summary>
    /// The part decides which appearance color a segment is fitted and recolored with; None has no
    /// color and makes GetPartColor throw.
    /// </summary>
    private enum BodyPart
    {
        None,
        UpperBody,
        UpperArms,
        LowerArms,
        Leggings,
        Shoes,
        ShoeSoles,
        Head,
        Hair
    }

    /// <summary>
    /// The view of the owning builder that the nested foot and torso builders use for geometry
    /// queries and for adding segments.
    /// </summary>
    private interface IBuildContext
    {
        Vector3 FindSurfacePoint(Vector3 start, Vector3 end, int boneId, Color color);
        Vector3 FindBoundaryPoint(Vector3 start, Vector3 end, int boneId, Predicate<JointState2> predicate, float threshold);
        IEnumerable<Vector3> SampleLine(Vector3 start, Vector3 end, float radius);
        IEnumerable<JointState2> QueryJoints(Plane plane, int[] boneIds);
        IEnumerable<JointState2> QueryJoints(Ray ray, int[] boneIds);
        /// <summary>
        /// Despite the name, it yields the vertex states of the listed bones, not triangles.
        /// </summary>
        IEnumerable<JointState2> GetTrianglesForBones(int[] boneIds);
        void AddSegment(ShapeSegment segment);
        void AddMirroredSegment(ShapeSegment segment);
        Color GetColorAt(Vector2 uv);
        Color GetPartColor(BodyPart part);
    }

    private interface IOutlineBuilder
    {
        float GetThickness();
        void SetThickness(float thickness);
        void Render(Character3D character);
    }

    private interface IFootBuilder
    {
        float GetThickness();
        void SetThickness(float thickness);
        void Build(Character3D character);
    }

    /// <summary>
    /// A cluster tree leaf that also records its body part. The index argument is the bone id used
    /// for mirroring, torso grouping and cluster grouping.
    /// </summary>
    private sealed class ShapeSegment : GaussianTreeNode
    {
        private readonly BodyPart partKind;

        public ShapeSegment(GaussianObject gaussian, int index, BodyPart partKind) : base(gaussian, index, null)
        {
            this.partKind = partKind;
        }

        public BodyPart GetPartKind()
        {
            return partKind;
        }
    }

    /// <summary>
    /// Forwards each call to private members of the owning OutlineBuilder, which gives the nested
    /// builders access without exposing those members.
    /// </summary>
    private sealed class BuildContext : IBuildContext
    {
        private readonly OutlineBuilder owner;

        public BuildContext(OutlineBuilder owner)
        {
            this.owner = owner;
        }

        public void AddSegment(ShapeSegment segment)
        {
            // Appends directly to the owner's list; nothing here mirrors the segment.
            owner.segments.Add(segment);
        }

        public void AddMirroredSegment(ShapeSegment segment)
        {
            owner.AddMirroredSegment(segment);
        }

        public IEnumerable<Vector3> SampleLine(Vector3 start, Vector3 end, float radius)
        {
            return owner.SpacePoints(start, end, radius);
        }

        public Vector3 FindSurfacePoint(Vector3 start, Vector3 end, int boneId, Color color)
        {
            return owner.FindColorBoundary(start, end, boneId, color, 0.5f);
        }

        public Vector3 FindBoundaryPoint(Vector3 start, Vector3 end, int boneId, Predicate<JointState2> predicate, float threshold = 0.5f)
        {
            return owner.FindBoundary(start, end, boneId, predicate, threshold);
        }

        /// <summary>
        /// Walks the bones in the order given and yields each bone's vertex states from GetBones();
        /// unknown bone ids are skipped.
        /// </summary>
        public IEnumerable<JointState2> GetTrianglesForBones(params int[] boneIds)
        {
            foreach (int boneId in boneIds)
            {
                if (owner.jointIndicesByBone.TryGetValue(boneId, out IReadOnlyList<int> indices))
                {
                    foreach (int index in indices)
                    {
                        yield return owner.source.GetBones()[index];
                    }
                }
            }
        }

        public Color GetColorAt(Vector2 uv)
        {
            return owner.source.SampleColor(uv);
        }

        public Color GetPartColor(BodyPart part)
        {
            return owner.GetPartColor(part);
        }

        /// <summary>
        /// Crossings of all triangles of the listed bones, in bone order. A triangle shared by two
        /// listed bones is visited once per bone, so its crossings can appear twice.
        /// </summary>
        public IEnumerable<JointState2> QueryJoints(Plane plane, params int[] boneIds)
        {
            return GetTriangles(boneIds).SelectMany((Triplet t) => owner.IntersectTriangle(plane, t));
        }

        public IEnumerable<JointState2> QueryJoints(Ray ray, params int[] boneIds)
        {
            return GetTriangles(boneIds).SelectMany((Triplet t) => owner.IntersectTriangle(ray, t));
        }

        private IEnumerable<Triplet> GetTriangles(int[] boneIds)
        {
            foreach (int boneId in boneIds)
            {
                if (owner.trianglesByBone.TryGetValue(boneId, out IReadOnlyList<Triplet> triangles))
                {
                    foreach (Triplet triangle in triangles)
                    {
                        yield return triangle;
                    }
                }
            }
        }
    }

    private static class SliceQueries
    {
        /// <summary>
        /// Torso cross-sections use the four spine bones only.
        /// </summary>
        public static IEnumerable<JointState2> GetTorsoJoints(Plane plane, Character3D character, IBuildContext context)
        {
            int[] boneIds = new int[4];
            boneIds[0] = character.Root.GetDepth();
            boneIds[1] = character.LowerSpine.GetDepth();
            boneIds[2] = character.MiddleSpine.GetDepth();
            boneIds[3] = character.Chest.GetDepth();
            return context.QueryJoints(plane, boneIds);
        }

        /// <summary>
        /// Depth rays also include both thigh bones, so a ray can hit the hips below the spine
        /// bones.
        /// </summary>
        public static IEnumerable<JointState2> GetTorsoJoints(Ray ray, Character3D character, IBuildContext context)
        {
            int[] boneIds = new int[6];
            boneIds[0] = character.Root.GetDepth();
            boneIds[1] = character.LowerSpine.GetDepth();
            boneIds[2] = character.MiddleSpine.GetDepth();
            boneIds[3] = character.Chest.GetDepth();
            boneIds[4] = character.LThigh.GetDepth();
            boneIds[5] = character.RThigh.GetDepth();
            return context.QueryJoints(ray, boneIds);
        }

        /// <summary>
        /// Returns the highest spine bone whose joint lies below y. For example, a height between
        /// the middle-spine and chest joints gives the middle spine; anything at or below the lower
        /// spine gives the root.
        /// </summary>
        public static int GetSpineBone(float y, Character3D character)
        {
            if (y > BoneHierarchyExtensions.WorldPosition(character.Chest).Y)
            {
                return character.Chest.GetDepth();
            }
            if (y > BoneHierarchyExtensions.WorldPosition(character.MiddleSpine).Y)
            {
                return character.MiddleSpine.GetDepth();
            }
            if (y > BoneHierarchyExtensions.WorldPosition(character.LowerSpine).Y)
            {
                return character.LowerSpine.GetDepth();
            }
            return character.Root.GetDepth();
        }
    }

    /// <summary>
    /// Foot builder for ClothingFit.Lines. It cuts the foot with planes perpendicular to Z, adds
    /// one shoe Gaussian at the toe end and a column of slices along the sole.
    /// </summary>
    private sealed class AnkleBuilder : IFootBuilder
    {
        private readonly IBuildContext context;
        private Character3D character;
        private float thickness;

        public AnkleBuilder(IBuildContext context)
        {
            this.context = context;
        }

        public float GetThickness()
        {
            return thickness;
        }

        public void SetThickness(float value)
        {
            thickness = value;
        }

        public void Build(Character3D character)
        {
            this.character = character;
            Vector3 toe = BoneHierarchyExtensions.WorldPosition(character.LToe);
            BuildToeCap(toe);
            BuildSole(toe);
        }

        private void BuildToeCap(Vector3 toe)
        {
            int boneId = character.LToe.GetDepth();
            // The largest Z among the toe and foot vertices marks the front of the shoe.
            float maxZ = context.GetTrianglesForBones(new int[] { boneId, character.LFoot.GetDepth() }).Max((JointState2 p) => p.Position.Z);
            GaussianObject? fit = FitSlice((toe.Z + maxZ) / 2f, boneId);
            if (fit.HasValue)
            {
                GaussianObject gaussian = fit.Value;
                // The center moves toward the toe joint by thickness/2 radii before averaging with
                // maxZ. Example: toe Z 10, maxZ 20, thickness 0.5, radius 4 gives Z 14.5 instead
                // of 15.
                gaussian.Position.Z = (toe.Z - GetThickness() / 2f * gaussian.Radius + maxZ) / 2f;
                gaussian.Color = context.GetPartColor(BodyPart.Shoes);
                context.AddSegment(new ShapeSegment(gaussian, boneId, BodyPart.Shoes));
            }
        }

        private void BuildSole(Vector3 toe)
        {
            int boneId = character.LFoot.GetDepth();
            List<JointState2> joints = context.GetTrianglesForBones(new int[] { boneId }).ToList();
            // The smallest Z of the foot vertices marks the back end of the sole run.
            float minZ = joints.Min((JointState2 p) => p.Position.Z);
            GaussianObject? fit = FitSlice((toe.Z + minZ) / 2f, boneId);
            if (fit.HasValue)
            {
                float radius = fit.Value.Radius;
                // Only Z matters along this run, since each sample is turned into a Z plane. The
                // run begins thickness/2 radii in from the back and ends at the toe joint's Z.
                Vector3 start = new Vector3(0f, 0f, minZ + GetThickness() / 2f * radius);
                Vector3 end = new Vector3(0f, 0f, toe.Z);
                Color shoesColor = context.GetPartColor(BodyPart.Shoes);
                Color pantsColor = context.GetPartColor(BodyPart.Leggings);
                bool first = true;
                foreach (Vector3 point in context.SampleLine(start, end, radius))
                {
                    GaussianObject? slice = FitSlice(point.Z, boneId);
                    if (slice.HasValue)
                    {
                        GaussianObject gaussian = slice.Value;
                        // The first successful slice is tagged as pants, Leggings, and every later
                        // one as shoes.
                        gaussian.Color = first ? pantsColor : shoesColor;
                        context.AddSegment(new ShapeSegment(gaussian, boneId, first ? BodyPart.Leggings : BodyPart.Shoes));
                        first = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fits a Z slice by bounding box rather than least squares, using every crossing on the
        /// bone's triangles with no color or Id filter. The radius is the mean of the X and Y
        /// half-extents: a box 6 wide and 4 tall gives (6 + 4)/4 = 2.5.
        /// </summary>
        private GaussianObject? FitSlice(float z, int boneId)
        {
            Plane plane = new Plane(new Vector3(0f, 0f, z), Vector3.UnitZ);
            List<JointState2> joints = context.QueryJoints(plane, new int[] { boneId }).ToList();
            if (joints.Count == 0)
            {
                return null;
            }
            BoundingBox box = BoundingBox.FromPoints(joints.Select((JointState2 p) => p.Position).ToArray());
            float radius = Vector3.Dot(box.Maximum - box.Minimum, new Vector3(1f, 1f, 0f)) / 4f;
            return new GaussianObject
            {
                Position = 0.5f * (box.Minimum + box.Maximum),
                Radius = radius
            };
        }
    }

    /// <summary>
    /// Torso builder for BigMiddle. It stacks center Gaussians down the chest line and adds a
    /// mirrored pair of side Gaussians between each pair of neighbors, then continues center
    /// Gaussians in pants color down to the thigh joint when the waist lies above it.
    /// </summary>
    private sealed class BigMiddleBuilder : IOutlineBuilder
    {
        private readonly IBuildContext context;
        private Character3D character;
        private float thickness;

        public BigMiddleBuilder(IBuildContext context)
        {
            this.context = context;
        }

        public float GetThickness()
        {
            return thickness;
        }

        public void SetThickness(float value)
        {
            thickness = value;
        }

        public void Render(Character3D character)
        {
            this.character = character;
            Color shirtColor = context.GetPartColor(BodyPart.UpperBody);
            int chestId = character.Chest.GetDepth();
            Vector3 chest = BoneHierarchyExtensions.WorldPosition(character.Chest);
            Vector3 thigh = BoneHierarchyExtensions.WorldPosition(character.LThigh);
            // The waist is found by searching straight down from the chest toward Y = 0 on the
            // root bone, and the top by searching straight up toward the character height on the
            // chest bone; both stay on the chest's X and Z.
            Vector3 waist = context.FindSurfacePoint(chest, new Vector3(chest.X, 0f, chest.Z), character.Root.GetDepth(), shirtColor);
            Vector3 top = context.FindSurfacePoint(chest, new Vector3(chest.X, character.Height, chest.Z), chestId, shirtColor);
            BoundingBox box = GetSliceBounds(chest.Y, null);
            // Half the front-to-back depth at chest height sets the spacing for the whole column.
            float radius = (box.Maximum.Z - box.Minimum.Z) / 2f;
            GaussianObject? previous = null;
            foreach (Vector3 point in context.SampleLine(top - GetThickness() * radius * Vector3.UnitY, waist, radius))
            {
                GaussianObject current = AddCenterSlice(point.Y, shirtColor);
                if (previous.HasValue)
                {
                    // Each side Gaussian sits halfway in height between the previous and the
                    // current center slice.
                    AddSideSphere((previous.Value.Position.Y + point.Y) / 2f, current, shirtColor, null);
                }
                previous = current;
            }
            if (previous.HasValue)
            {
                // The last side Gaussian's height depends on its own radius, placing its center (1
                // - thickness/2) radii above the waist.
                AddSideSphere(waist.Y, previous.Value, shirtColor, (float r) => waist.Y + (1f - GetThickness() / 2f) * r);
            }
            if (waist.Y > thigh.Y)
            {
                Color pantsColor = context.GetPartColor(BodyPart.Leggings);
                foreach (Vector3 point in context.SampleLine(waist, new Vector3(waist.X, thigh.Y, waist.Z), radius))
                {
                    AddCenterSlice(point.Y, pantsColor, BodyPart.Leggings);
                }
            }
        }

        private GaussianObject AddCenterSlice(float y, Color color)
        {
            return AddCenterSlice(y, color, BodyPart.UpperBody);
        }

        /// <summary>
        /// The center is the middle of the slice's bounding box over the spine triangles, the
        /// radius is half its Z depth, and the bone comes from the slice height.
        /// </summary>
        private GaussianObject AddCenterSlice(float y, Color color, BodyPart part)
        {
            BoundingBox box = GetSliceBounds(y, null);
            Vector3 center = 0.5f * (box.Minimum + box.Maximum);
            float radius = (box.Maximum.Z - box.Minimum.Z) / 2f;
            GaussianObject gaussian = new GaussianObject
            {
                Position = center,
                Radius = radius,
                Color = color
            };
            int boneId = SliceQueries.GetSpineBone(y, character);
            context.AddSegment(new ShapeSegment(gaussian, boneId, part));
            return gaussian;
        }

        /// <summary>
        /// Bisects a radius between 0 and the center Gaussian's radius so that a side Gaussian
        /// touching the slice's right edge overlaps the center by the thickness fraction. Example:
        /// center radius 10, candidate 5 and distance 12 give 2·(15 - 12)/15 = 0.4; at thickness
        /// 0.5 that is too little, so the radius grows.
        /// </summary>
        private void AddSideSphere(float y, GaussianObject center, Color color, Func<float, float> heightForRadius)
        {
            if (heightForRadius == null)
            {
                heightForRadius = (float r) => y;
            }
            Vector3 position = default(Vector3);
            float low = 0f;
            float high = center.Radius;
            float radius;
            do
            {
                position.Z = center.Position.Z;
                radius = (low + high) / 2f;
                position.Y = heightForRadius(radius);
                // Only crossings whose X exceeds the center radius count toward the right edge,
                // and the candidate is placed one radius inside that edge.
                BoundingBox box = GetSliceBounds(position.Y, (JointState2 p) => p.Position.X > center.Radius);
                position.X = box.Maximum.X - radius;
                if (2f * (center.Radius + radius - Vector3.Distance(position, center.Position)) / (center.Radius + radius) > GetThickness())
                {
                    high = radius;
                }
                else
                {
                    low = radius;
                }
            }
            while (high - low > 0.001f);
            // A ray starting 1000 units back along Z measures the body's depth at the chosen
            // point. With fewer than two hits nothing is added; otherwise Z is set to the midpoint
            // of the nearest and farthest hits.
            List<JointState2> hits = SliceQueries.GetTorsoJoints(new Ray(position - 1000f * Vector3.UnitZ, Vector3.UnitZ), character, context).ToList();
            if (hits.Count < 2)
            {
                return;
            }
            position.Z = (hits.Min((JointState2 p) => p.Position.Z) + hits.Max((JointState2 p) => p.Position.Z)) / 2f;
            GaussianObject gaussian = new GaussianObject
            {
                Position = position,
                Radius = radius,
                Normal = Vector3.UnitX,
                Color = color
            };
            int boneId = SliceQueries.GetSpineBone(position.Y, character);
            ShapeSegment segment = new ShapeSegment(gaussian, boneId, BodyPart.UpperBody);
            context.AddSegment(segment);
            // The mirror copy keeps the same spine bone id and has X negated.
            context.AddMirroredSegment(segment);
        }

        private BoundingBox GetSliceBounds(float y, Func<JointState2, bool> filter)
        {
            // Horizontal cut at height y through the spine bones' triangles.
            IEnumerable<JointState2> joints = SliceQueries.GetTorsoJoints(new Plane(y * Vector3.UnitY, Vector3.UnitY), character, context);
            if (filter != null)
            {
                joints = joints.Where(filter);
            }
            return BoundingBox.FromPoints(joints.Select((JointState2 p) => p.Position).ToArray());
        }
    }

    /// <summary>
    /// Torso builder for Lines. It places horizontal rows of lineCount Gaussians that span the
    /// torso width, from the top of the shirt to the waist, then continues in pants color down to
    /// the thigh joint.
    /// </summary>
    private sealed class LinesBuilder : IOutlineBuilder
    {
        private readonly IBuildContext context;
        private Character3D character;
        private float thickness;
        private int lineCount;

        public LinesBuilder(IBuildContext context)
        {
            this.context = context;
            // Both defaults are overwritten by BuildTorso before Render.
            SetThickness(0.5f);
            SetLineCountValue(3);
        }

        public float GetThickness()
        {
            return thickness;
        }

        public void SetThickness(float value)
        {
            thickness = value;
        }

        public int GetLineCountValue()
        {
            return lineCount;
        }

        public void SetLineCountValue(int value)
        {
            lineCount = value;
        }

        public void Render(Character3D character)
        {
            this.character = character;
            Color shirtColor = context.GetPartColor(BodyPart.UpperBody);
            int chestId = character.Chest.GetDepth();
            Vector3 chest = BoneHierarchyExtensions.WorldPosition(character.Chest);
            Vector3 thigh = BoneHierarchyExtensions.WorldPosition(character.LThigh);
            Vector3 waist = context.FindSurfacePoint(chest, new Vector3(chest.X, 0f, chest.Z), character.Root.GetDepth(), shirtColor);
            Vector3 top = context.FindSurfacePoint(chest, new Vector3(chest.X, character.Height, chest.Z), chestId, shirtColor);
            // The row radius at chest height sets the vertical spacing between rows.
            float radius = GetRowRadius(chest.Y);
            bool first = true;
            // The first row starts thickness/2 radii below the top so that its Gaussians reach the
            // top boundary.
            foreach (Vector3 point in context.SampleLine(top - radius * GetThickness() / 2f * Vector3.UnitY, waist, radius))
            {
                AddRow(point.Y, BodyPart.UpperBody, first);
                first = false;
            }
            if (waist.Y > thigh.Y)
            {
                foreach (Vector3 point in context.SampleLine(waist, new Vector3(waist.X, thigh.Y, waist.Z), radius))
                {
                    AddRow(point.Y, BodyPart.Leggings, false);
                }
            }
        }

        private float GetRowRadius(float y)
        {
            List<JointState2> joints = SliceQueries.GetTorsoJoints(new Plane(y * Vector3.UnitY, Vector3.UnitY), character, context).ToList();
            float maxX = joints.Max((JointState2 p) => p.Position.X);
            // Sizes the radius so that lineCount Gaussians spaced (2 - thickness)·r apart exactly
            // span the slice width, since that span equals ((2 - t)·n + t)·r. Width 30, thickness
            // 0.5 and 3 lines give r = 30 / 5 = 6.
            return (maxX - joints.Min((JointState2 p) => p.Position.X)) / ((2f - GetThickness()) * GetLineCountValue() + GetThickness());
        }

        private void AddRow(float y, BodyPart part, bool isTop)
        {
            float radius = GetRowRadius(y);
            int boneId = SliceQueries.GetSpineBone(y, character);
            List<JointState2> joints = SliceQueries.GetTorsoJoints(new Plane(new Vector3(0f, y, 0f), Vector3.UnitY), character, context).ToList();
            float minX = joints.Min((JointState2 p) => p.Position.X);
            float maxX = joints.Max((JointState2 p) => p.Position.X);
            // The row endpoints are inset by thickness/2 radii, so SampleLine's count comes out as
            // lineCount. In the example the inset is 1.5 and the span 27, giving centers 6, 15 and
            // 24 units in from the left edge.
            Vector3 left = new Vector3(minX + radius * GetThickness() / 2f, y, 0f);
            Vector3 right = new Vector3(maxX - radius * GetThickness() / 2f, y, 0f);
            List<Vector3> points = context.SampleLine(left, right, radius).ToList();
            Color color = context.GetPartColor(part);
            // An empty row, or a top row with fewer than three points, collapses to one centered
            // Gaussian that is no longer treated as top.
            if (points.Count == 0 || isTop && points.Count < 3)
            {
                points.Clear();
                points.Add(0.5f * (left + right));
                isTop = false;
            }
            for (int i = 0; i < points.Count; i++)
            {
                // The top row drops its first and last points, so with three lines only the middle
                // Gaussian remains.
                if (!isTop || (i != 0 && i != points.Count - 1))
                {
                    Vector3 position = points[i];
                    // A ray along Z through the point finds the body's front and back; the Z stays
                    // 0 when fewer than two hits come back.
                    joints = SliceQueries.GetTorsoJoints(new Ray(points[i] - 1000f * Vector3.UnitZ, Vector3.UnitZ), character, context).ToList();
                    if (joints.Count >= 2)
                    {
                        float minZ = joints.Min((JointState2 p) => p.Position.Z);
                        float maxZ = joints.Max((JointState2 p) => p.Position.Z);
                        position.Z = 0.5f * (minZ + maxZ);
                    }
                    GaussianObject gaussian = new GaussianObject
                    {
                        Position = position,
                        Radius = radius,
                        Color = color
                    };
                    context.AddSegment(new ShapeSegment(gaussian, boneId, part));
                }
            }
        }
    }

    /// <summary>
    /// Foot builder for ClothingFit.Even. It fills the shoe in two runs, heel to toe joint on the
    /// foot bone and toe joint to toe tip on the toe bone, with rows of Gaussians across X.
    /// </summary>
    private sealed class ToeBuilder : IFootBuilder
    {
        private readonly IBuildContext context;
        private Character3D character;
        private float thickness;

        public ToeBuilder(IBuildContext context)
        {
            this.context = context;
            SetThickness(0.5f);
        }

        public float GetThickness()
        {
            return thickness;
        }

        public void SetThickness(float value)
        {
            thickness = value;
        }

        public void Build(Character3D character)
        {
            this.character = character;
            Vector3 foot = BoneHierarchyExtensions.WorldPosition(character.LFoot);
            Vector3 toe = BoneHierarchyExtensions.WorldPosition(character.LToe);
            BuildShoe(foot, toe);
        }

        private void BuildShoe(Vector3 foot, Vector3 toe)
        {
            int footId = character.LFoot.GetDepth();
            int toeId = character.LToe.GetDepth();
            Color shoesColor = context.GetPartColor(BodyPart.Shoes);
            // Requires the LToe bone to have at least one child; its position marks the toe's
            // direction.
            Vector3 toeTip = BoneHierarchyExtensions.WorldPosition(character.LToe.Children[0]);
            // Searches from the toe joint through the foot joint to a point as far beyond it
            // again, keeping the farthest plane that is still mostly shoe-colored.
            Vector3 heel = context.FindSurfacePoint(toe, 2f * foot - toe, footId, shoesColor);
            AddShoeSlices(heel, toe, footId);
            // The tip is the farthest plane toward a point one toe-joint-to-child length past the
            // child where toe-bone crossings still dominate.
            Vector3 tip = context.FindBoundaryPoint(toe, 2f * toeTip - toe, toeId, (JointState2 p) => p.Id == toeId, 0.5f);
            AddShoeSlices(toe, tip, toeId);
        }

        /// <summary>
        /// Fits rows of shoe-colored Gaussians on Z planes along start→end for one bone. The
        /// mid-run slice gives the starting radius and each row's width decides how many columns it
        /// gets. Only the very first Gaussian of the foot-bone run is tagged and colored as pants.
        /// </summary>
        private void AddShoeSlices(Vector3 start, Vector3 end, int boneId)
        {
            Color shoesColor = context.GetPartColor(BodyPart.Shoes);
            Color pantsColor = context.GetPartColor(BodyPart.Leggings);
            Plane plane = new Plane(0.5f * (start + end), Vector3.UnitZ);
            List<JointState2> joints = context.QueryJoints(plane, new int[] { boneId }).Where((JointState2 p) => context.GetColorAt(p.Uv) == shoesColor).ToList();
            if (joints.Count > 0)
            {
                GetBounds(joints, out Vector3 min, out Vector3 max);
                // Radius from the vertical extent, so (2 - thickness) radii span the shoe's
                // height.
                float radius = (max.Y - min.Y) / (2f - GetThickness());
                // This count only decides whether the run is long enough to sample; SampleLine
                // works out its own count from the full 3D distance.
                int count = (int)Math.Round(Math.Abs(end.Z - start.Z) / radius / (2f - GetThickness()));
                bool isFoot = boneId == character.LFoot.GetDepth();
                if (count > 0)
                {
                    // The iterator takes radius by value when it is created, so the reassignment
                    // inside the loop changes only the column math for later rows, not the row
                    // spacing.
                    foreach (Vector3 point in context.SampleLine(start, end, radius))
                    {
                        plane = new Plane(point, Vector3.UnitZ);
                        joints = context.QueryJoints(plane, new int[] { boneId }).Where((JointState2 p) => context.GetColorAt(p.Uv) == shoesColor).ToList();
                        if (joints.Count > 0)
                        {
                            GetBounds(joints, out min, out max);
                            // The number of columns that fit across the row at (2 -
                            // thickness)·radius spacing; a row too narrow for one column adds
                            // nothing.
                            int columns = (int)Math.Round((max.X - min.X) / radius / (2f - GetThickness()));
                            if (columns > 0)
                            {
                                // Averages the height and the per-column width into a new radius.
                                // Example: height 6, width 10, 2 columns and thickness 0.5 give
                                // 0.5·(6 + 5)/1.5 ≈ 3.67.
                                radius = 0.5f * (max.Y - min.Y + (max.X - min.X) / columns) / (2f - GetThickness());
                                float y = (min.Y + max.Y) / 2f;
                                foreach (Vector3 position in context.SampleLine(new Vector3(min.X, y, point.Z), new Vector3(max.X, y, point.Z), radius))
                                {
                                    GaussianObject gaussian = new GaussianObject
                                    {
                                        Position = position,
                                        Radius = radius,
                                        Color = isFoot ? pantsColor : shoesColor
                                    };
                                    context.AddSegment(new ShapeSegment(gaussian, boneId, isFoot ? BodyPart.Leggings : BodyPart.Shoes));
                                    isFoot = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Torso builder for Ellipses. It places rings of Gaussians just inside the body surface, found
    /// by rays from a point right of center. Each hit is mirrored across X, and the rings run from
    /// the shirt top to the waist, then in pants color down to the thigh joint.
    /// </summary>
    private sealed class EllipsesBuilder : IOutlineBuilder
    {
        private readonly IBuildContext context;
        private Character3D character;
        private float thickness;

        public EllipsesBuilder(IBuildContext context)
        {
            this.context = context;
            SetThickness(0.5f);
        }

        public float GetThickness()
        {
            return thickness;
        }

        public void SetThickness(float value)
        {
            thickness = value;
        }

        public void Render(Character3D character)
        {
            this.character = character;
            Color shirtColor = context.GetPartColor(BodyPart.UpperBody);
            int chestId = character.Chest.GetDepth();
            Vector3 chest = BoneHierarchyExtensions.WorldPosition(character.Chest);
            Vector3 thigh = BoneHierarchyExtensions.WorldPosition(character.LThigh);
            Vector3 waist = context.FindSurfacePoint(chest, new Vector3(chest.X, 0f, chest.Z), character.Root.GetDepth(), shirtColor);
            Vector3 top = context.FindSurfacePoint(chest, new Vector3(chest.X, character.Height, chest.Z), chestId, shirtColor);
            float radius = GetRingRadius(chest.Y);
            bool first = true;
            foreach (Vector3 point in context.SampleLine(top - radius * GetThickness() / 2f * Vector3.UnitY, waist, radius))
            {
                AddRing(point.Y, BodyPart.UpperBody, first);
                first = false;
            }
            if (waist.Y > thigh.Y)
            {
                foreach (Vector3 point in context.SampleLine(waist, new Vector3(waist.X, thigh.Y, waist.Z), radius))
                {
                    AddRing(point.Y, BodyPart.Leggings, false);
                }
            }
        }

        private void AddRing(float y, BodyPart part, bool isTop)
        {
            float radius = GetRingRadius(y);
            int boneId = GetSpineBone(y);
            // Rays start on the right of center at (1 - thickness/2) radii, at the ring's height.
            Vector3 origin = new Vector3(radius * (1f - GetThickness() / 2f), y, 0f);
            Ray ray = new Ray(origin, Vector3.UnitZ);
            AddHit(boneId, radius, ray, part, true);
            ray = new Ray(origin, -Vector3.UnitZ);
            AddHit(boneId, radius, ray, part, true);
            // Ordinary rings add two diagonal rays toward +X. With mirroring that gives up to
            // eight Gaussians per ring, against four for the top ring.
            if (!isTop)
            {
                ray = new Ray(origin, Vector3.Normalize(2f * Vector3.UnitX + Vector3.UnitZ));
                AddHit(boneId, radius, ray, part, true);
                ray = new Ray(origin, Vector3.Normalize(2f * Vector3.UnitX - Vector3.UnitZ));
                AddHit(boneId, radius, ray, part, true);
            }
        }

        private float GetRingRadius(float y)
        {
            List<JointState2> joints = SliceQueries.GetTorsoJoints(new Plane(y * Vector3.UnitY, Vector3.UnitY), character, context).ToList();
            float maxZ = joints.Max((JointState2 p) => p.Position.Z);
            // The depth-based radius divides the slice's Z extent by (4 - thickness); an extent of
            // 21 at thickness 0.5 gives 6.
            float depthRadius = (maxZ - joints.Min((JointState2 p) => p.Position.Z)) / (4f - GetThickness());
            float perimeterRadius = EstimateRadius(joints);
            // The perimeter estimate wins when it is smaller; otherwise the two are averaged, so 8
            // and 6 give 7.
            if (!(perimeterRadius < depthRadius))
            {
                return (perimeterRadius + depthRadius) / 2f;
            }
            return perimeterRadius;
        }

        private float EstimateRadius(IReadOnlyList<JointState2> joints)
        {
            // Sums the distances between consecutive crossing pairs, which gives the slice's
            // outline length. Eight Gaussians spaced (2 - thickness)·r apart then cover it:
            // outline 96 at thickness 0.5 gives r = 8.
            float outerLength = 0f;
            // Assumes an even count of points arranged in pairs, as IntersectTriangle yields them.
            for (int i = 0; i < joints.Count; i += 2)
            {
                outerLength += Vector3.Distance(joints[i].Position, joints[i + 1].Position);
            }
            float outerRadius = outerLength / 8f / (2f - GetThickness());
            float innerLength = 0f;
            for (int i = 0; i < joints.Count; i += 2)
            {
                // The inner outline moves each point one outer radius against its Velocity. If
                // that loop measures 48 the inner radius is 4 and the result is (8 + 4)/2 = 6.
                innerLength += Vector3.Distance(joints[i].Position - outerRadius * joints[i].Velocity, joints[i + 1].Position - outerRadius * joints[i + 1].Velocity);
            }
            float innerRadius = innerLength / 8f / (2f - GetThickness());
            return (outerRadius + innerRadius) / 2f;
        }

        /// <summary>
        /// Same height-to-bone rule as SliceQueries.GetSpineBone: the highest spine bone whose
        /// joint lies below y.
        /// </summary>
        private int GetSpineBone(float y)
        {
            if (y > BoneHierarchyExtensions.WorldPosition(character.Chest).Y)
            {
                return character.Chest.GetDepth();
            }
            if (y > BoneHierarchyExtensions.WorldPosition(character.MiddleSpine).Y)
            {
                return character.MiddleSpine.GetDepth();
            }
            if (y > BoneHierarchyExtensions.WorldPosition(character.LowerSpine).Y)
            {
                return character.LowerSpine.GetDepth();
            }
            return character.Root.GetDepth();
        }

        private void AddHit(int boneId, float radius, Ray ray, BodyPart part, bool mirror)
        {
            // Takes the first hit in enumeration order, meaning bone order and then triangle
            // order, not necessarily the nearest along the ray.
            JointState2 hit = SliceQueries.GetTorsoJoints(ray, character, context).FirstOrDefault();
            // A hit with zero Velocity is skipped.
            if (hit.Velocity != Vector3.Zero)
            {
                // The center is moved one radius from the hit point against its Velocity, so the
                // Gaussian sits just inside the surface.
                ShapeSegment segment = new ShapeSegment(new GaussianObject
                {
                    Position = hit.Position - hit.Velocity * radius,
                    Radius = radius,
                    Color = context.GetPartColor(part)
                }, boneId, part);
                context.AddSegment(segment);
                if (mirror)
                {
                    context.AddMirroredSegment(segment);
                }
            }
        }
    }
}
