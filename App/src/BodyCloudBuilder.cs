/*
 * Turns a character source's skinned vertices and clothing triangles into a cloud of colored
 * spheres (gaussians), each tagged with a bone index, and then groups them into a clustered
 * hierarchy. BuildCharacter drives a fixed pipeline over three shared lists. Vertices and
 * triangles are copied from the source and optionally subdivided, one gaussian is made per vertex,
 * and long triangles or triangle pairs are filled with extra gaussians. Every gaussian is then
 * pulled inward and resized, and appearance passes trim, mirror, merge, recolor and rebuild hands
 * and feet. The pose is applied last and three ClusterBuilder passes produce the returned levels;
 * setters only affect the next BuildCharacter call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Tracking;
using BoundingBox = SharpDX.BoundingBox;
using Color = SharpDX.Color;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;

/// <summary>
/// Keeps all build state in fields, so each BuildCharacter call overwrites the vertices, triangles
/// and gaussians of the previous one.
/// </summary>
internal sealed class BodyCloudBuilder : ICharacterBuilder
{
    /// <summary>
    /// Fallback color when appearance colors are off, given to gaussians not taken directly from a
    /// source vertex: subdivision midpoints, fill points and mirrored copies.
    /// </summary>
    private static readonly Color UnsampledColor = Color.Red;
    /// <summary>
    /// Used for hand, shoe upper and sole gaussians when the appearance supplies no color for them.
    /// </summary>
    private static readonly Color DefaultAccessoryColor = Color.Gold;
    /// <summary>
    /// Given to every merged gaussian when appearance colors are off.
    /// </summary>
    private static readonly Color MergedColor = Color.Green;

    private readonly ICharacterSource source;
    /// <summary>
    /// Each Triplet holds three indexes into vertices; SplitEdge both rewrites entries in place and
    /// appends new ones.
    /// </summary>
    private readonly List<Triplet> triangles = new List<Triplet>();
    /// <summary>
    /// Starts as the source's bone list; SplitEdge appends midpoints past its original count, which
    /// AddVertexGaussians uses to tell them apart.
    /// </summary>
    private readonly List<JointState2> vertices = new List<JointState2>();
    /// <summary>
    /// Until filling starts, entry i is the gaussian built from vertices[i]; FillQuad and
    /// FillTriangle rely on this to read a corner's bone from gaussians[index].
    /// </summary>
    private readonly List<GaussianTreeNode> gaussians = new List<GaussianTreeNode>();
    /// <summary>
    /// Set at the start of BuildCharacter; every bone lookup in the private helpers assumes it is
    /// set.
    /// </summary>
    private Character3D character;
    private bool useAppearanceColors;
    /// <summary>
    /// Base gaussian size for the current build: radiusScale times character.Scale, e.g. 0.03 × 1 =
    /// 0.03.
    /// </summary>
    private float radius;
    private float radiusScale;
    private SamplingMode samplingMode;
    private Color baseColor;
    private float smoothing;
    private bool applyBoneFilter;
    private bool applyShoulderFilter;
    /// <summary>
    /// The only filter the constructor leaves at false, so torso shrinking is off unless set.
    /// </summary>
    private bool applyTorsoFilter;
    private SymmetryMode symmetryMode;
    private float maxRadius;

    /// <summary>
    /// Order-free defaults; a later setter call simply replaces each value before the next build.
    /// </summary>
    public BodyCloudBuilder(ICharacterSource source)
    {
        this.source = source;
        SetRadiusScale(0.03f);
        SetSamplingMode(SamplingMode.TriangleArea);
        SetBaseColor(Color.White);
        SetSmoothing(0.8f);
        SetSymmetryMode(SymmetryMode.Triangles);
        SetApplyBoneFilter(true);
        SetApplyShoulderFilter(true);
        SetMaxRadius(1.5f);
    }

    public float GetRadiusScale()
    {
        return radiusScale;
    }

    public void SetRadiusScale(float value)
    {
        radiusScale = value;
    }

    public SamplingMode GetSamplingMode()
    {
        return samplingMode;
    }

    public void SetSamplingMode(SamplingMode value)
    {
        samplingMode = value;
    }

    public Color GetBaseColor()
    {
        return baseColor;
    }

    public void SetBaseColor(Color value)
    {
        baseColor = value;
    }

    public float GetSmoothing()
    {
        return smoothing;
    }

    public void SetSmoothing(float value)
    {
        smoothing = value;
    }

    public bool GetApplyBoneFilter()
    {
        return applyBoneFilter;
    }

    public void SetApplyBoneFilter(bool value)
    {
        applyBoneFilter = value;
    }

    public bool GetApplyShoulderFilter()
    {
        return applyShoulderFilter;
    }

    public void SetApplyShoulderFilter(bool value)
    {
        applyShoulderFilter = value;
    }

    public bool GetApplyTorsoFilter()
    {
        return applyTorsoFilter;
    }

    public void SetApplyTorsoFilter(bool value)
    {
        applyTorsoFilter = value;
    }

    public SymmetryMode GetSymmetryMode()
    {
        return symmetryMode;
    }

    public void SetSymmetryMode(SymmetryMode value)
    {
        symmetryMode = value;
    }

    public float GetMaxRadius()
    {
        return maxRadius;
    }

    public void SetMaxRadius(float value)
    {
        maxRadius = value;
    }

    /// <summary>
    /// Order matters here. radius must be set before subdivision and sizing, and gaussians must be
    /// cleared right before AddVertexGaussians so their indexes match vertex indexes. Filling must
    /// follow so that OverlapsExisting already sees the vertex gaussians. The returned
    /// ExpansionLevels carries the coarse cluster list and an update callback that does nothing.
    /// </summary>
    public ExpansionLevels BuildCharacter(Character3D character, ActorAppearance appearance)
    {
        this.character = character;
        // Without appearance colors, the fixed base, red, green and gold colors are used instead
        // of samples from the source.
        useAppearanceColors = !appearance.ColorsNotSet;
        radius = GetRadiusScale() * character.Scale;
        // ApplyAppearance runs before EnsureCanAnimate, so the source is already updated even when
        // the check then throws.
        source.ApplyAppearance(appearance);
        EnsureCanAnimate(character);
        vertices.Clear();
        vertices.AddRange(source.GetBones());
        triangles.Clear();
        triangles.AddRange(source.GetClothing());
        // Only Subdivide mode splits triangles, and it adds no fill gaussians because the switch
        // below handles just Quads and Triangles.
        if (GetSymmetryMode() == SymmetryMode.Subdivide)
        {
            SubdivideLargeTriangles();
        }
        gaussians.Clear();
        AddVertexGaussians();
        switch (GetSymmetryMode())
        {
            case SymmetryMode.Quads:
                FillQuads();
                break;
            case SymmetryMode.Triangles:
                FillTriangles();
                break;
        }
        ApplySmoothing();
        ApplyAppearanceDetails(appearance);
        MarkerPicker.ApplyPose(gaussians, character);
        return new ExpansionLevels(BuildLevels(), new Action<ActorAppearance, ExpansionLevels>((updatedAppearance, levels) => { }));
    }

    /// <summary>
    /// Repeatedly halves the longest edge of any triangle whose area exceeds a disk of the current
    /// radius or whose longest edge exceeds 2.2 radii. i only advances when a triangle passes, so a
    /// split triangle, stored back at i, is measured again; halves appended at the end are checked
    /// when the loop reaches them. Example with radius 0.03: maxArea ≈ 0.00283 and maxEdge = 0.066,
    /// so a 0.1-long edge becomes two 0.05 edges.
    /// </summary>
    private void SubdivideLargeTriangles()
    {
        double maxArea = Math.PI * Math.Pow(radius, 2d);
        double maxEdge = 2.2 * radius;
        int i = 0;
        while (i < triangles.Count)
        {
            TriangleMetrics metrics = Measure(triangles[i]);
            if (metrics.Area > maxArea || metrics.LongestEdge > maxEdge)
            {
                SplitEdge(metrics.LongestStart, metrics.LongestEnd);
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Adds a midpoint vertex on edge (start, end) and splits every triangle using that edge, so
    /// neighbors stay joined at the new vertex. Position, velocity, weight and UV are averaged; Id
    /// comes from the heavier endpoint, with ties going to start. The first half swaps start for
    /// the midpoint and replaces the triangle in place, the second swaps end and is appended.
    /// Neither half keeps both start and end, so the growing loop never splits them again.
    /// </summary>
    private void SplitEdge(int start, int end)
    {
        JointState2 first = vertices[start];
        JointState2 second = vertices[end];
        JointState2 middle = new JointState2
        {
            Position = Vector3.Lerp(first.Position, second.Position, 0.5f),
            Velocity = Vector3.Lerp(first.Velocity, second.Velocity, 0.5f),
            Id = first.Weight >= second.Weight ? first.Id : second.Id,
            Weight = SharpDX.MathUtil.Lerp(first.Weight, second.Weight, 0.5f),
            Uv = Vector2.Lerp(first.Uv, second.Uv, 0.5f)
        };
        int middleIndex = vertices.Count;
        vertices.Add(middle);
        for (int i = 0; i < triangles.Count; i++)
        {
            Triplet triangle = triangles[i];
            if (!triangle.ContainsPair(start, end))
            {
                continue;
            }
            Triplet firstHalf = new Triplet
            {
                First = triangle.First == start ? middleIndex : triangle.First,
                Second = triangle.Second == start ? middleIndex : triangle.Second,
                Third = triangle.Third == start ? middleIndex : triangle.Third
            };
            Triplet secondHalf = new Triplet
            {
                First = triangle.First == end ? middleIndex : triangle.First,
                Second = triangle.Second == end ? middleIndex : triangle.Second,
                Third = triangle.Third == end ? middleIndex : triangle.Third
            };
            triangles[i] = firstHalf;
            triangles.Add(secondHalf);
        }
    }

    /// <summary>
    /// Creates one gaussian per vertex in vertex order, tagged with the vertex Id as bone and using
    /// the vertex Velocity as its normal. Size depends on the sampling mode, after which
    /// ScaleForBone may shrink it; any other mode keeps size equal to radius.
    /// </summary>
    private void AddVertexGaussians()
    {
        for (int index = 0; index < vertices.Count; index++)
        {
            JointState2 point = vertices[index];
            float size = radius;
            SamplingMode mode = GetSamplingMode();
            if (mode == SamplingMode.NeighborDistance)
            {
                // Neighbors are the distinct vertices sharing a triangle with this one, and the
                // size is half their average distance, capped at radius. Example: neighbors 0.04
                // and 0.02 away give halves 0.02 and 0.01, average 0.015, below 0.03. A vertex in
                // no triangle has no neighbors, and Average then throws.
                List<int> neighbors = triangles.Where(t => t.First == index).SelectMany(t => new[] { t.Second, t.Third })
                    .Concat(triangles.Where(t => t.Second == index).SelectMany(t => new[] { t.First, t.Third }))
                    .Concat(triangles.Where(t => t.Third == index).SelectMany(t => new[] { t.First, t.Second }))
                    .Distinct()
                    .ToList();
                size = (float)Math.Min(radius, neighbors.Average(n => 0.5 * (point.Position - vertices[n].Position).Length()));
            }
            else if (mode == SamplingMode.TriangleArea)
            {
                // A third of the adjacent triangles' total area is this vertex's share, and the
                // size is the radius of a disk with that area, capped at 1.2 radii. Example: total
                // 0.0027 gives a share of 0.0009 and sqrt(0.0009/π) ≈ 0.0169. A vertex with no
                // adjacent triangles gets size 0.
                IEnumerable<Triplet> adjacent = triangles.Where(t => t.First == index || t.Second == index || t.Third == index);
                float area = 0.33333334f * adjacent.Sum(t => GetArea(t));
                size = Math.Min(radius * 1.2f, (float)Math.Sqrt(area / Math.PI));
            }
            ScaleForBone(ref size, vertices[index].Id);
            // With appearance colors the source is sampled at the vertex UV. Otherwise subdivision
            // midpoints (index at or past the source's bone count) are red and source vertices
            // take the base color.
            GaussianObject gaussian = new GaussianObject
            {
                Position = point.Position,
                Radius = size,
                Normal = point.Velocity,
                Color = useAppearanceColors
                    ? source.SampleColor(point.Uv)
                    : index >= source.GetBones().Count ? UnsampledColor : GetBaseColor()
            };
            gaussians.Add(new GaussianTreeNode(gaussian, vertices[index].Id, null));
        }
    }

    /// <summary>
    /// Triangles whose longest edge passes the threshold are grouped by that edge, and only pairs
    /// accepted by IsQuad are filled; a long triangle without such a partner gets no fill in this
    /// mode.
    /// </summary>
    private void FillQuads()
    {
        foreach (EdgeGroup group in GroupByEdge(GetLongEdgeTriangles()))
        {
            FillQuad(group);
        }
    }

    /// <summary>
    /// Fills a quad with a bilinear grid of gaussians. The corners from GroupByEdge run around the
    /// quad's outline: p0 and p2 are the ends of the shared long edge, and p1 and p3 are the two
    /// opposite apexes. The bone is read from gaussians[FirstIndex], which is valid because those
    /// entries still match vertices.
    /// </summary>
    private void FillQuad(EdgeGroup group)
    {
        int bone = gaussians[group.FirstIndex].GetIndex();
        JointState2 p0 = vertices[group.FirstIndex];
        JointState2 p1 = vertices[group.SecondIndex];
        JointState2 p2 = vertices[group.ThirdIndex];
        JointState2 p3 = vertices[group.FourthIndex];
        float size = radius;
        ScaleForBone(ref size, bone);
        bool isShoulder = bone == character.LShoulder.GetDepth() || bone == character.RShoulder.GetDepth();
        bool isForearm = bone == character.LForearm.GetDepth() || bone == character.RForearm.GetDepth();
        // Shoulder and forearm bones get a shorter minimum length and tighter spacing. Example for
        // another bone with size 0.03: minLength 0.09 and spacing 0.06, so an average side of 0.25
        // gives round(0.25/0.06 − 1) = round(3.17) = 3 inner steps of 0.25.
        float minLength = isShoulder | isForearm ? 2.5f * size : 3f * size;
        float spacing = isShoulder | isForearm ? 1.5f * size : 2f * size;
        double lengthU = 0.5 * ((p0.Position - p1.Position).Length() + (p2.Position - p3.Position).Length());
        int stepsU = lengthU > minLength ? (int)Math.Round(lengthU / spacing - 1d) : 0;
        float stepU = 1f / (stepsU + 1);
        double lengthV = 0.5 * ((p1.Position - p2.Position).Length() + (p0.Position - p3.Position).Length());
        int stepsV = lengthV > minLength ? (int)Math.Round(lengthV / spacing - 1d) : 0;
        float stepV = 1f / (stepsV + 1);
        // A side no longer than minLength gets zero steps; when both sides do, the quad adds
        // nothing.
        if (stepsU <= 0 && stepsV <= 0)
        {
            return;
        }
        float u = 0f;
        for (int i = 0; i <= stepsU + 1; i++, u += stepU)
        {
            bool onEdgeU = i == 0 || i == stepsU + 1;
            float v = 0f;
            for (int j = 0; j <= stepsV + 1; j++, v += stepV)
            {
                bool onEdgeV = j == 0 || j == stepsV + 1;
                // The four corners already hold vertex gaussians and are skipped, but the other
                // border points remain candidates.
                if (onEdgeU & onEdgeV)
                {
                    continue;
                }
                GaussianObject candidate = new GaussianObject
                {
                    Position = Vector3.Lerp(Vector3.Lerp(p0.Position, p1.Position, u), Vector3.Lerp(p3.Position, p2.Position, u), v),
                    Normal = Vector3.Lerp(Vector3.Lerp(p0.Velocity, p1.Velocity, u), Vector3.Lerp(p3.Velocity, p2.Velocity, u), v),
                    Radius = size,
                    Color = useAppearanceColors
                        ? source.SampleColor(Vector2.Lerp(Vector2.Lerp(p0.Uv, p1.Uv, u), Vector2.Lerp(p3.Uv, p2.Uv, u), v))
                        : UnsampledColor
                };
                // Each candidate is checked against every gaussian, including those this fill has
                // just added.
                if (!OverlapsExisting(candidate))
                {
                    gaussians.Add(new GaussianTreeNode(candidate, bone, null));
                }
            }
        }
    }

    /// <summary>
    /// Fills each long-edged triangle on its own, using the rotation from GetLongEdgeTriangles so
    /// that the long edge runs from a to b.
    /// </summary>
    private void FillTriangles()
    {
        foreach (Triplet triangle in GetLongEdgeTriangles())
        {
            FillTriangle(triangle);
        }
    }

    /// <summary>
    /// Lays a grid of barycentric weights, with weightA stepping along side c–a and weightB along
    /// c–b, and c taking the rest. Step counts and spacing follow the same rules as FillQuad.
    /// </summary>
    private void FillTriangle(Triplet triangle)
    {
        int bone = gaussians[triangle.First].GetIndex();
        JointState2 a = vertices[triangle.First];
        JointState2 b = vertices[triangle.Second];
        JointState2 c = vertices[triangle.Third];
        float size = radius;
        ScaleForBone(ref size, bone);
        bool isShoulder = bone == character.LShoulder.GetDepth() || bone == character.RShoulder.GetDepth();
        bool isForearm = bone == character.LForearm.GetDepth() || bone == character.RForearm.GetDepth();
        float minLength = isShoulder | isForearm ? 2.5f * size : 3f * size;
        float spacing = isShoulder | isForearm ? 1.5f * size : 2f * size;
        float lengthA = (a.Position - c.Position).Length();
        int stepsA = lengthA > minLength ? (int)Math.Round((double)(lengthA / spacing - 1f)) : 0;
        float stepA = 1f / (stepsA + 1);
        float lengthB = (b.Position - c.Position).Length();
        int stepsB = lengthB > minLength ? (int)Math.Round((double)(lengthB / spacing - 1f)) : 0;
        float stepB = 1f / (stepsB + 1);
        if (stepsA <= 0 && stepsB <= 0)
        {
            return;
        }
        float weightA = 0f;
        for (int i = 0; i <= stepsA + 1; i++, weightA += stepA)
        {
            bool onEdgeA = i == 0 || i == stepsA + 1;
            float weightB = 0f;
            for (int j = 0; j <= stepsB + 1; j++, weightB += stepB)
            {
                bool onEdgeB = j == 0 || j == stepsB + 1;
                // Skips the grid corners: (0,0) is c, the far end of each axis alone is a or b,
                // and the far corner lies outside the triangle.
                if (onEdgeA & onEdgeB)
                {
                    continue;
                }
                float weightC = 1f - weightA - weightB;
                // Points with weightA + weightB above 1 lie beyond edge a–b and are dropped; the
                // 0.01 margin absorbs float error from repeatedly adding the steps. Example: with
                // 3 and 2 steps, (0.75, 1/3) gives weightC ≈ −0.083 and is skipped.
                if (weightC < -0.01f)
                {
                    continue;
                }
                // Unlike FillQuad, this normalizes the interpolated normal.
                GaussianObject candidate = new GaussianObject
                {
                    Position = weightA * a.Position + weightB * b.Position + weightC * c.Position,
                    Normal = Vector3.Normalize(weightA * a.Velocity + weightB * b.Velocity + weightC * c.Velocity),
                    Radius = size,
                    Color = useAppearanceColors
                        ? source.SampleColor(weightA * a.Uv + weightB * b.Uv + weightC * c.Uv)
                        : UnsampledColor
                };
                if (!OverlapsExisting(candidate))
                {
                    gaussians.Add(new GaussianTreeNode(candidate, bone, null));
                }
            }
        }
    }

    /// <summary>
    /// A candidate overlaps when its center is closer to an existing center than the smaller of
    /// their two radii. Example: radii 0.03 and 0.018 with centers 0.02 apart give 0.02 ≥ 0.018, so
    /// the candidate is kept.
    /// </summary>
    private bool OverlapsExisting(GaussianObject candidate)
    {
        return gaussians.Any(node => (node.GetGaussian().Position - candidate.Position).Length() < Math.Min(node.GetGaussian().Radius, candidate.Radius));
    }

    /// <summary>
    /// Yields triangles whose single longest edge exceeds three radii, rotated so that edge runs
    /// from First to Second; the rotation keeps the winding order. The comparisons are strict, so a
    /// triangle whose two longest edges are equal is never yielded.
    /// </summary>
    private IEnumerable<Triplet> GetLongEdgeTriangles()
    {
        float threshold = 3f * radius;
        foreach (Triplet triangle in triangles)
        {
            Vector3 a = vertices[triangle.First].Position;
            Vector3 b = vertices[triangle.Second].Position;
            Vector3 c = vertices[triangle.Third].Position;
            float ab = Vector3.Distance(a, b);
            float bc = Vector3.Distance(b, c);
            float ac = Vector3.Distance(a, c);
            if (ab > threshold && ab > bc && ab > ac)
            {
                yield return triangle;
            }
            else if (bc > threshold && bc > ab && bc > ac)
            {
                yield return new Triplet(triangle.Second, triangle.Third, triangle.First);
            }
            else if (ac > threshold && ac > ab && ac > bc)
            {
                yield return new Triplet(triangle.Third, triangle.First, triangle.Second);
            }
        }
    }

    /// <summary>
    /// Buckets candidates by their long edge regardless of direction and turns each bucket accepted
    /// by IsQuad into an EdgeGroup. Because each candidate's long edge is its First–Second pair, a
    /// bucket holds triangles meeting on an edge that is longest in both.
    /// </summary>
    private IEnumerable<EdgeGroup> GroupByEdge(IEnumerable<Triplet> candidates)
    {
        Dictionary<uint, List<Triplet>> byEdge = new Dictionary<uint, List<Triplet>>();
        foreach (Triplet triangle in candidates)
        {
            uint key = GetEdgeKey(triangle.First, triangle.Second);
            List<Triplet> list;
            if (!byEdge.TryGetValue(key, out list))
            {
                list = new List<Triplet>();
                byEdge.Add(key, list);
            }
            list.Add(triangle);
        }
        // Since q[1].Second equals q[0].First, the corners are q[0].Second, q[0].Third, q[0].First
        // and q[1].Third, which traces the quad's outline with the shared edge as its diagonal.
        return byEdge.Values.Where(IsQuad).Select(q => new EdgeGroup
        {
            FirstIndex = q[0].Second,
            SecondIndex = q[0].Third,
            ThirdIndex = q[1].Second,
            FourthIndex = q[1].Third
        });
    }

    /// <summary>
    /// Enlarges gaussians on arm-descendant and hand bones by 1.2 when the shoulder filter is on.
    /// It runs only from ApplySmoothing, after ScaleForBone has already applied 0.6 to shoulder
    /// descendants, so such a gaussian ends at 0.6 × 1.2 = 0.72 of its base size.
    /// </summary>
    private void ScaleForArms(ref float size, int boneIndex)
    {
        if (!GetApplyShoulderFilter())
        {
            return;
        }
        Bone3D bone = character.Bones[boneIndex];
        bool isArm = bone.IsDescendantOf(character.RShoulder) || bone.IsDescendantOf(character.LShoulder);
        bool isHand = bone.GetDepth() == character.RHand.GetDepth() || bone.GetDepth() == character.LHand.GetDepth();
        if (isArm | isHand)
        {
            size = size * 1.2f;
        }
    }

    /// <summary>
    /// Matches bones by GetDepth, the same numbering used for node bone indexes and positions in
    /// character.Bones.
    /// </summary>
    private void ScaleForTorso(ref float size, int boneIndex)
    {
        if (!GetApplyTorsoFilter())
        {
            return;
        }
        Bone3D bone = character.Bones[boneIndex];
        if (bone.GetDepth() == character.Root.GetDepth()
            || bone.GetDepth() == character.LowerSpine.GetDepth()
            || bone.GetDepth() == character.MiddleSpine.GetDepth()
            || bone.GetDepth() == character.Chest.GetDepth())
        {
            size = size * 0.8f;
        }
    }

    /// <summary>
    /// Applied to vertex and fill gaussians. Shoulder and leg bones get 0.8 and return early, so
    /// the shoulder bone itself never also takes the arm factor; other shoulder descendants get
    /// 0.6. Example: radius 0.03 becomes 0.024 below a thigh and 0.018 on an arm bone below a
    /// shoulder.
    /// </summary>
    private void ScaleForBone(ref float size, int boneIndex)
    {
        if (!GetApplyBoneFilter())
        {
            return;
        }
        Bone3D bone = character.Bones[boneIndex];
        bool isShoulder = bone.GetDepth() == character.RShoulder.GetDepth() || bone.GetDepth() == character.LShoulder.GetDepth();
        bool isArm = bone.IsDescendantOf(character.RShoulder) || bone.IsDescendantOf(character.LShoulder);
        bool isLeg = bone.IsDescendantOf(character.LThigh) || bone.IsDescendantOf(character.RThigh);
        if (isShoulder | isLeg)
        {
            size = size * 0.8f;
            return;
        }
        if (isArm)
        {
            size = size * 0.6f;
        }
    }

    /// <summary>
    /// Pulls each gaussian inward against its normal by smoothing × radius, e.g. 0.8 × 0.03 =
    /// 0.024, then applies arm and torso scaling, so the offset uses the radius from before that
    /// scaling. With smoothing 0 the method returns at once, and ScaleForArms and ScaleForTorso are
    /// skipped as well.
    /// </summary>
    private void ApplySmoothing()
    {
        if (GetSmoothing() == 0f)
        {
            return;
        }
        for (int i = 0; i < gaussians.Count; i++)
        {
            GaussianTreeNode node = gaussians[i];
            GaussianObject gaussian = node.GetGaussian();
            gaussian.Position -= GetSmoothing() * gaussian.Radius * Vector3.Normalize(gaussian.Normal);
            ScaleForArms(ref gaussian.Radius, node.GetIndex());
            ScaleForTorso(ref gaussian.Radius, node.GetIndex());
            // Rebuilds the node around the changed gaussian, keeping its bone index.
            gaussians[i] = new GaussianTreeNode(gaussian, node.GetIndex(), null);
        }
    }

    /// <summary>
    /// Trimming before mirroring means trimmed points are never mirrored, and hands and feet are
    /// rebuilt after merging, so their new gaussians are never merged. SymmetrizePairs runs last,
    /// over the final set. Without appearance colors, null colors are passed, so shirt coloring is
    /// skipped and hands and shoes fall back to gold.
    /// </summary>
    private void ApplyAppearanceDetails(ActorAppearance appearance)
    {
        TrimShoulders();
        MirrorUnpairedGaussians();
        MergeOverlappingGaussians();
        ColorShirt(useAppearanceColors ? appearance.ShirtColor : null);
        ReplaceHands(useAppearanceColors ? appearance.HandsColor : null);
        ReplaceFeet(
            useAppearanceColors ? appearance.ShoesColor : null,
            useAppearanceColors ? appearance.ShoeSolesColor : null);
        SymmetrizePairs();
    }

    private void TrimShoulders()
    {
        TrimBehindPlane(character.RShoulder, Vector3.Normalize(character.RForearm.Offset));
        TrimBehindPlane(character.LShoulder, Vector3.Normalize(character.LForearm.Offset));
    }

    /// <summary>
    /// Removes gaussians on this bone that lie behind a plane through the bone's world position,
    /// that is, those with a negative dot product against planeNormal; TrimShoulders passes the
    /// normalized forearm Offset as that normal.
    /// </summary>
    private void TrimBehindPlane(Bone3D bone, Vector3 planeNormal)
    {
        Vector3 planeOrigin = BoneHierarchyExtensions.WorldPosition(bone);
        gaussians.RemoveAll(node => node.GetIndex() == bone.GetDepth()
            && Vector3.Dot(node.GetGaussian().Position - planeOrigin, planeNormal) < 0f);
    }

    /// <summary>
    /// Snapshots the matches first because entries are replaced while iterating; IndexOf still
    /// finds each node because only that node's own slot changes.
    /// </summary>
    private void ColorShirt(Color? shirtColor)
    {
        if (!shirtColor.HasValue)
        {
            return;
        }
        foreach (GaussianTreeNode node in gaussians.Where(n => IsShirtCandidate(n, shirtColor.Value)).ToList())
        {
            int index = gaussians.IndexOf(node);
            GaussianObject gaussian = gaussians[index].GetGaussian();
            gaussian.Color = shirtColor.Value;
            gaussians[index] = new GaussianTreeNode(gaussian, gaussians[index].GetIndex(), null);
        }
    }

    /// <summary>
    /// A candidate sits on a shoulder bone, lacks the shirt color, and lies within two radii in X
    /// of that bone's T-pose translation. Example with radius 0.03: bone X 0.2 accepts centers
    /// strictly between 0.14 and 0.26.
    /// </summary>
    private bool IsShirtCandidate(GaussianTreeNode node, Color shirtColor)
    {
        if (node.GetIndex() != character.RShoulder.GetDepth() && node.GetIndex() != character.LShoulder.GetDepth())
        {
            return false;
        }
        if (node.GetGaussian().Color == shirtColor)
        {
            return false;
        }
        float boneX = character.Bones[node.GetIndex()].GetAbsoluteTransform(character.TPose).TranslationVector.X;
        return Math.Abs(boneX - node.GetGaussian().Position.X) < 2f * radius;
    }

    /// <summary>
    /// Removes every gaussian on either hand bone (bones below the hands are untouched) and then
    /// adds four new gaussians per hand.
    /// </summary>
    private void ReplaceHands(Color? handsColor)
    {
        gaussians.RemoveAll(IsOnHand);
        AddHand(character.RHand, handsColor);
        AddHand(character.LHand, handsColor);
    }

    /// <summary>
    /// Builds a hand from the wrist and two children found by name suffix; Single throws unless
    /// each suffix matches exactly one child. Direction is the average of the two child offsets.
    /// Example: both children 0.1 from the wrist along one line give length 0.1, palm spheres at
    /// 0.015 and 0.06 with radii 0.025 and 0.03, and finger spheres of radius 0.02.
    /// </summary>
    private void AddHand(Bone3D hand, Color? handsColor)
    {
        Vector3 wrist = BoneHierarchyExtensions.WorldPosition(hand);
        Vector3 first = BoneHierarchyExtensions.WorldPosition(hand.Children.Single(b => b.Name.EndsWith(ResourceStrings4.GetString(-194553234))));
        Vector3 second = BoneHierarchyExtensions.WorldPosition(hand.Children.Single(b => b.Name.EndsWith(ResourceStrings4.GetString(-194535052))));
        Vector3 direction = 0.5f * (first - wrist + (second - wrist));
        float length = direction.Length();
        GaussianObject[] parts = new GaussianObject[]
        {
            new GaussianObject { Position = wrist + 0.15f * direction, Radius = 0.25f * length },
            new GaussianObject { Position = wrist + 0.6f * direction, Radius = 0.3f * length },
            new GaussianObject { Position = 0.75f * first + 0.25f * second, Radius = 0.2f * length },
            new GaussianObject { Position = 0.75f * second + 0.25f * first, Radius = 0.2f * length }
        };
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Color = handsColor ?? DefaultAccessoryColor;
            gaussians.Add(new GaussianTreeNode(parts[i], hand.GetDepth(), null));
        }
    }

    /// <summary>
    /// The cut height is half the right foot's world Y and is used for both legs; matching
    /// gaussians are removed before new feet are built.
    /// </summary>
    private void ReplaceFeet(Color? shoesColor, Color? solesColor)
    {
        float footHeight = BoneHierarchyExtensions.WorldPosition(character.RFoot).Y / 2f;
        gaussians.RemoveAll(node => IsShinNearFoot(node, footHeight));
        AddFoot(character.RFoot, shoesColor, solesColor);
        AddFoot(character.LFoot, shoesColor, solesColor);
    }

    /// <summary>
    /// A shin's own gaussians are removed only below footHeight, while those on any bone below
    /// either shin are removed at every height.
    /// </summary>
    private bool IsShinNearFoot(GaussianTreeNode node, float footHeight)
    {
        Bone3D bone = character.Bones[node.GetIndex()];
        if (ReferenceEquals(bone, character.LShin) || ReferenceEquals(bone, character.RShin))
        {
            return node.GetGaussian().Position.Y < footHeight;
        }
        return bone.IsDescendantOf(character.LShin) || bone.IsDescendantOf(character.RShin);
    }

    /// <summary>
    /// Builds a shoe from three boxes filled by GridGaussians: a heel, a front section, and a tip
    /// narrowed by toeHeight/2 on each side that reaches toeHeight further forward. The foot must
    /// have exactly one child, and both bones need joints above the toe center, or Single or
    /// Average throws.
    /// </summary>
    private void AddFoot(Bone3D foot, Color? shoesColor, Color? solesColor)
    {
        Color upper = shoesColor ?? DefaultAccessoryColor;
        Color sole = solesColor ?? DefaultAccessoryColor;
        // The shoe is two-tone only when the resolved colors differ; with both colors missing,
        // both are gold and a single-tone shoe is built.
        bool twoTone = sole != upper;
        Bone3D toe = foot.Children.Single();
        Vector3 toeCenter = BoneHierarchyExtensions.WorldPosition(toe);
        IEnumerable<JointState2> footJoints = vertices.Where(j => j.Id == foot.GetDepth());
        // Uses 0.8 of the average height of the foot joints above the toe center; toe height uses
        // the plain average.
        float footHeight = 0.8f * footJoints.Where(j => j.Position.Y > toeCenter.Y).Average(j => j.Position.Y);
        IEnumerable<JointState2> toeJoints = vertices.Where(j => j.Id == toe.GetDepth());
        float toeHeight = toeJoints.Where(j => j.Position.Y > toeCenter.Y).Average(j => j.Position.Y);
        // Splits heel from front midway between the foot joints' largest Z and the toe joints'
        // smallest Z, e.g. 0.05 and 0.07 give 0.06.
        float split = (footJoints.Max(j => j.Position.Z) + toeJoints.Min(j => j.Position.Z)) / 2f;

        // Single-tone uppers start at ground level with size footHeight/2. Two-tone uppers start
        // at one fifth of footHeight with size two fifths of it, leaving a band for the sole
        // below.
        BoundingBox heel = new BoundingBox
        {
            Minimum = new Vector3
            {
                X = footJoints.Min(j => j.Position.X),
                Y = twoTone ? footHeight / 5f : 0f,
                Z = footJoints.Min(j => j.Position.Z)
            },
            Maximum = new Vector3
            {
                X = footJoints.Max(j => j.Position.X),
                Y = footHeight,
                Z = split
            }
        };
        gaussians.AddRange(GridGaussians(heel, twoTone ? footHeight * 2f / 5f : footHeight / 2f, upper)
            .Select(g => new GaussianTreeNode(g, foot.GetDepth(), null)));
        if (twoTone)
        {
            // The sole reuses the box footprint from ground level to two thirds of the height,
            // with smaller gaussians whose normals face down.
            BoundingBox heelSole = heel;
            heelSole.Minimum.Y = 0f;
            heelSole.Maximum.Y = footHeight * 2f / 3f;
            gaussians.AddRange(GridGaussians(heelSole, footHeight / 3f, sole)
                .Select(g => new GaussianTreeNode(FacingDown(g), foot.GetDepth(), null)));
        }

        BoundingBox front = new BoundingBox
        {
            Minimum = new Vector3
            {
                X = toeJoints.Min(j => j.Position.X),
                Y = twoTone ? toeHeight / 5f : 0f,
                Z = split
            },
            Maximum = new Vector3
            {
                X = toeJoints.Max(j => j.Position.X),
                Y = toeHeight,
                Z = toeJoints.Max(j => j.Position.Z) - toeHeight
            }
        };
        gaussians.AddRange(GridGaussians(front, twoTone ? toeHeight * 2f / 5f : toeHeight / 2f, upper)
            .Select(g => new GaussianTreeNode(g, toe.GetDepth(), null)));
        if (twoTone)
        {
            BoundingBox frontSole = front;
            frontSole.Minimum.Y = 0f;
            frontSole.Maximum.Y = toeHeight * 2f / 3f;
            gaussians.AddRange(GridGaussians(frontSole, toeHeight / 3f, sole)
                .Select(g => new GaussianTreeNode(FacingDown(g), toe.GetDepth(), null)));
        }

        BoundingBox tip = new BoundingBox
        {
            Minimum = new Vector3
            {
                X = front.Minimum.X + toeHeight / 2f,
                Y = front.Minimum.Y,
                Z = front.Maximum.Z
            },
            Maximum = new Vector3
            {
                X = front.Maximum.X - toeHeight / 2f,
                Y = front.Maximum.Y,
                Z = front.Maximum.Z + toeHeight
            }
        };
        gaussians.AddRange(GridGaussians(tip, twoTone ? toeHeight * 2f / 5f : toeHeight / 2f, upper)
            .Select(g => new GaussianTreeNode(g, toe.GetDepth(), null)));
        if (twoTone)
        {
            BoundingBox tipSole = tip;
            tipSole.Minimum.Y = 0f;
            tipSole.Maximum.Y = toeHeight * 2f / 3f;
            gaussians.AddRange(GridGaussians(tipSole, toeHeight / 3f, sole)
                .Select(g => new GaussianTreeNode(FacingDown(g), toe.GetDepth(), null)));
        }
    }

    /// <summary>
    /// Copies a gaussian with its normal replaced by Vector3.Down, so sole gaussians face the
    /// ground.
    /// </summary>
    private static GaussianObject FacingDown(GaussianObject gaussian)
    {
        return new GaussianObject
        {
            Position = gaussian.Position,
            Radius = gaussian.Radius,
            Normal = Vector3.Down,
            Color = gaussian.Color
        };
    }

    /// <summary>
    /// Places equal gaussians at the cell centers of a regular grid, with round(extent / (1.8
    /// size)) cells per axis. Example: extent 0.1 and size 0.025 give round(2.22) = 2 cells, a half
    /// step of 0.025, and centers at minimum + 0.025 and minimum + 0.075. If any axis rounds to
    /// zero or less, the box yields nothing.
    /// </summary>
    private IEnumerable<GaussianObject> GridGaussians(BoundingBox box, float size, Color color)
    {
        Vector3 extent = box.Maximum - box.Minimum;
        float spacing = 1.8f * size;
        int countX = (int)Math.Round((double)(extent.X / spacing));
        float halfStepX = extent.X / countX / 2f;
        int countY = (int)Math.Round((double)(extent.Y / spacing));
        float halfStepY = extent.Y / countY / 2f;
        int countZ = (int)Math.Round((double)(extent.Z / spacing));
        float halfStepZ = extent.Z / countZ / 2f;
        for (int i = 0; i < countX; i++)
        {
            float x = box.Minimum.X + (2 * i + 1) * halfStepX;
            for (int j = 0; j < countY; j++)
            {
                float y = box.Minimum.Y + (2 * j + 1) * halfStepY;
                for (int k = 0; k < countZ; k++)
                {
                    float z = box.Minimum.Z + (2 * k + 1) * halfStepZ;
                    yield return new GaussianObject
                    {
                        Position = new Vector3(x, y, z),
                        Radius = size,
                        Color = color
                    };
                }
            }
        }
    }

    /// <summary>
    /// When a gaussian's counterpart from MarkerPicker.FindNearest comes later in the list, the
    /// counterpart is overwritten with this gaussian's X-mirrored position and normal and its
    /// radius, while keeping its own color and bone. Earlier entries therefore set the shape of
    /// both sides. A null counterpart gives IndexOf −1 and is skipped.
    /// </summary>
    private void SymmetrizePairs()
    {
        for (int i = 0; i < gaussians.Count; i++)
        {
            GaussianTreeNode counterpart = MarkerPicker.FindNearest(gaussians, gaussians[i], character);
            if (ReferenceEquals(counterpart, gaussians[i]))
            {
                continue;
            }
            int counterpartIndex = gaussians.IndexOf(counterpart);
            if (counterpartIndex > i)
            {
                GaussianObject original = gaussians[i].GetGaussian();
                counterpart = new GaussianTreeNode(new GaussianObject
                {
                    Position = new Vector3(-1f, 1f, 1f) * original.Position,
                    Normal = new Vector3(-1f, 1f, 1f) * original.Normal,
                    Radius = original.Radius,
                    Color = counterpart.GetGaussian().Color
                }, counterpart.GetIndex(), null);
                gaussians[counterpartIndex] = counterpart;
            }
        }
    }

    /// <summary>
    /// Each gaussian for which FindNearest returns null gets an X-mirrored copy on the mirror bone,
    /// or on the same bone when GetMirrorBone returns null. The snapshot keeps the new copies out
    /// of this pass, and without appearance colors the copies are red.
    /// </summary>
    private void MirrorUnpairedGaussians()
    {
        foreach (GaussianTreeNode node in gaussians.Where(IsUnpaired).ToList())
        {
            GaussianObject mirrored = node.GetGaussian();
            mirrored.Position *= new Vector3(-1f, 1f, 1f);
            mirrored.Normal *= new Vector3(-1f, 1f, 1f);
            if (!useAppearanceColors)
            {
                mirrored.Color = UnsampledColor;
            }
            Bone3D bone = character.Bones[node.GetIndex()];
            Bone3D mirrorBone = BoneHierarchyExtensions.GetMirrorBone(bone) ?? bone;
            gaussians.Add(new GaussianTreeNode(mirrored, mirrorBone.GetDepth(), null));
        }
    }

    /// <summary>
    /// Greedy merge, largest radius first, where each target leaves the queue along with the node
    /// FindNearest returns for it. Forearm targets are skipped and leave that node queued. Covered
    /// nodes share the target's bone, face the same half-space, and sit well inside it: target
    /// radius minus center distance must exceed a third of their radius. Example: two 0.03 radii
    /// 0.015 apart give 0.015 &gt; 0.01, so the node is covered.
    /// </summary>
    private void MergeOverlappingGaussians()
    {
        List<GaussianTreeNode> queue = gaussians.OrderByDescending(n => n.GetGaussian().Radius).ToList();
        while (queue.Count > 0)
        {
            GaussianTreeNode target = queue.First();
            GaussianTreeNode nearest = MarkerPicker.FindNearest(queue, target, character);
            queue.RemoveAt(0);
            if (target.GetIndex() == character.RForearm.GetDepth() || target.GetIndex() == character.LForearm.GetDepth())
            {
                continue;
            }
            List<GaussianTreeNode> covered = queue.FindAll(n => n.GetIndex() == target.GetIndex()
                && Vector3.Dot(n.GetGaussian().Normal, target.GetGaussian().Normal) > 0f
                && target.GetGaussian().Radius - Vector3.Distance(n.GetGaussian().Position, target.GetGaussian().Position) > n.GetGaussian().Radius / 3f);
            if (nearest != null)
            {
                queue.Remove(nearest);
            }
            if (!CollectionHelpers.HasItems(covered))
            {
                continue;
            }
            // If the target is its own nearest, or its nearest is covered, each covered node's
            // nearest joins the merge too. Otherwise covered nodes with no distinct counterpart
            // are dropped; the counterparts of the rest merge into the target's nearest, and the
            // rest merge into the target.
            if (ReferenceEquals(nearest, target) || nearest != null && covered.Contains(nearest))
            {
                covered = covered
                    .Concat(covered.Select(n => MarkerPicker.FindNearest(queue, n, character)))
                    .Where(n => n != null)
                    .Distinct()
                    .ToList();
            }
            else if (nearest != null && !ReferenceEquals(nearest, target))
            {
                covered.RemoveAll(n => ReferenceEquals(MarkerPicker.FindNearest(queue, n, character) ?? n, n));
                if (!CollectionHelpers.HasItems(covered))
                {
                    continue;
                }
                List<GaussianTreeNode> counterparts = covered.Select(n => MarkerPicker.FindNearest(queue, n, character)).ToList();
                GaussianTreeNode mergedCounterpart = Merge(nearest, counterparts);
                // Writing at IndexOf keeps each merged node in the slot of the node that absorbed
                // the others. Absorbed nodes leave both gaussians and the queue, so they never
                // become targets.
                gaussians[gaussians.IndexOf(nearest)] = mergedCounterpart;
                counterparts.ForEach(n => gaussians.Remove(n));
                counterparts.ForEach(n => queue.Remove(n));
            }
            GaussianTreeNode merged = Merge(target, covered);
            gaussians[gaussians.IndexOf(target)] = merged;
            covered.ForEach(n => gaussians.Remove(n));
            covered.ForEach(n => queue.Remove(n));
        }
    }

    /// <summary>
    /// Averages positions and normals weighted by radius and keeps total volume by taking the cube
    /// root of the summed cubed radii. Example: two 0.03 radii merge to (2 × 0.000027)^(1/3) ≈
    /// 0.0378. The bone index comes from main, and so does the color when appearance colors are on;
    /// others must be non-empty for Aggregate.
    /// </summary>
    private GaussianTreeNode Merge(GaussianTreeNode main, IEnumerable<GaussianTreeNode> others)
    {
        GaussianObject merged = default(GaussianObject);
        Vector3 weightedPositions = main.GetGaussian().Position * main.GetGaussian().Radius
            + others.Select(n => n.GetGaussian().Position * n.GetGaussian().Radius).Aggregate((x, y) => x + y);
        merged.Position = weightedPositions / (main.GetGaussian().Radius + others.Sum(n => n.GetGaussian().Radius));
        merged.Normal = Vector3.Normalize(main.GetGaussian().Normal * main.GetGaussian().Radius
            + others.Select(n => n.GetGaussian().Normal * n.GetGaussian().Radius).Aggregate((x, y) => x + y));
        merged.Radius = (float)Math.Pow(
            Math.Pow(main.GetGaussian().Radius, 3d) + others.Sum(n => Math.Pow(n.GetGaussian().Radius, 3d)),
            0.3333333333333333);
        merged.Color = useAppearanceColors ? main.GetGaussian().Color : MergedColor;
        return new GaussianTreeNode(merged, main.GetIndex(), null);
    }

    private float GetArea(Triplet triangle)
    {
        return Measure(triangle).Area;
    }

    /// <summary>
    /// Computes area with Heron's formula from the three side lengths. The longest edge is chosen
    /// with ties going to bc and then ac, and its ends are reported as vertex indexes for
    /// SplitEdge.
    /// </summary>
    private TriangleMetrics Measure(Triplet triangle)
    {
        Vector3 a = vertices[triangle.First].Position;
        Vector3 b = vertices[triangle.Second].Position;
        Vector3 c = vertices[triangle.Third].Position;
        float bc = Vector3.Distance(b, c);
        float ac = Vector3.Distance(a, c);
        float ab = Vector3.Distance(a, b);
        float halfPerimeter = (bc + ac + ab) / 2f;
        TriangleMetrics metrics = default(TriangleMetrics);
        metrics.Area = (float)Math.Sqrt((double)(halfPerimeter * (halfPerimeter - bc) * (halfPerimeter - ac) * (halfPerimeter - ab)));
        if (bc >= ac && bc >= ab)
        {
            metrics.LongestEdge = bc;
            metrics.LongestStart = triangle.Second;
            metrics.LongestEnd = triangle.Third;
        }
        else if (ac >= bc && ac >= ab)
        {
            metrics.LongestEdge = ac;
            metrics.LongestStart = triangle.First;
            metrics.LongestEnd = triangle.Third;
        }
        else
        {
            metrics.LongestEdge = ab;
            metrics.LongestStart = triangle.First;
            metrics.LongestEnd = triangle.Second;
        }
        return metrics;
    }

    /// <summary>
    /// Three clustering passes shrink the cloud, using chunk sizes ceil(count^(1/4)) for gaussians,
    /// ceil(count^(1/3)) for fine clusters and ceil(count^(1/2)) for middle ones. Example: 10000
    /// gaussians give chunk 10, 1000 fine clusters give 10, and 100 middle clusters give 10. Only
    /// the coarse list is returned.
    /// </summary>
    private IReadOnlyList<GaussianTreeNode> BuildLevels()
    {
        ClusterBuilder clusterBuilder = new ClusterBuilder();
        clusterBuilder.SetPadding(radius);
        clusterBuilder.SetRadiusScale(GetMaxRadius());
        clusterBuilder.SetChunkSize((int)Math.Ceiling(Math.Pow(gaussians.Count, 0.25)));
        clusterBuilder.SetHierarchical(false);
        List<GaussianTreeNode> fine = clusterBuilder.ClusterByBone(gaussians, character).ToList();
        clusterBuilder.SetChunkSize((int)Math.Ceiling(Math.Pow(fine.Count, 0.3333333333333333)));
        clusterBuilder.SetHierarchical(true);
        List<GaussianTreeNode> middle = clusterBuilder.GroupClustersByBone(fine, character).ToList();
        clusterBuilder.SetChunkSize((int)Math.Ceiling(Math.Pow(middle.Count, 0.5)));
        clusterBuilder.SetHierarchical(true);
        List<GaussianTreeNode> coarse = clusterBuilder.GroupClustersByBone(middle, character).ToList();
        return coarse;
    }

    /// <summary>
    /// Builds an order-independent key with the smaller index in the high 16 bits, so (5, 3) and
    /// (3, 5) both give (3 &lt;&lt; 16) + 5 = 196613. Keys stay distinct only while both indexes
    /// are below 65536.
    /// </summary>
    private static uint GetEdgeKey(int first, int second)
    {
        if (first < second)
        {
            return (uint)((first << 16) + second);
        }
        return (uint)((second << 16) + first);
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException, with messages from ResourceStrings4, when the source
    /// cannot animate the target.
    /// </summary>
    private void EnsureCanAnimate(Character3D target)
    {
        if (!source.CanAnimate(target))
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194535028), ResourceStrings4.GetString(-194535033));
        }
    }

    /// <summary>
    /// Accepts exactly two triangles that share their First–Second edge in opposite directions and
    /// whose six vertices all carry a single bone Id.
    /// </summary>
    private bool IsQuad(List<Triplet> pair)
    {
        if (pair.Count == 2 && pair[0].First == pair[1].Second && pair[0].Second == pair[1].First)
        {
            return pair
                .SelectMany(t => new[] { t.First, t.Second, t.Third })
                .Select(GetVertexBone)
                .Distinct()
                .Count() == 1;
        }
        return false;
    }

    private int GetVertexBone(int vertexIndex)
    {
        return vertices[vertexIndex].Id;
    }

    private bool IsOnHand(GaussianTreeNode node)
    {
        return node.GetIndex() == character.RHand.GetDepth() || node.GetIndex() == character.LHand.GetDepth();
    }

    /// <summary>
    /// A node counts as unpaired when FindNearest finds no counterpart for it in the current
    /// gaussian list.
    /// </summary>
    private bool IsUnpaired(GaussianTreeNode node)
    {
        return MarkerPicker.FindNearest(gaussians, node, character) == null;
    }

    /// <summary>
    /// Holds a quad's four vertex indexes in the outline order set by GroupByEdge.
    /// </summary>
    private struct EdgeGroup
    {
        public int FirstIndex;
        public int SecondIndex;
        public int ThirdIndex;
        public int FourthIndex;
    }

    /// <summary>
    /// Holds the result of Measure; LongestStart and LongestEnd are the vertex indexes at the ends
    /// of the longest edge.
    /// </summary>
    private struct TriangleMetrics
    {
        public float Area;
        public float LongestEdge;
        public int LongestStart;
        public int LongestEnd;
    }
}
