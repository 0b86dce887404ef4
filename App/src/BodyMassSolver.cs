/*
 * Weights tracked Gaussian samples by body region and by camera for a mesh fitting step. The
 * constructor maps the value each skeleton bone returns from GetDepth to one of five body groups.
 * ComputeMass sets the per-group weights and initializes the mesh builder from the tracking data.
 * Solve recomputes per-camera weights from the projected spine box and then has the builder update
 * positions. GetBoneWeight multiplies the two tables, so it needs both ComputeMass and
 * NormalizeWeights (through Solve) to have run.
 */
using evveTix.CharacterAnimation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

internal sealed class BodyMassSolver
{
    /// <summary>
    /// Per-camera factors filled by NormalizeWeights; only the first camera-count entries are used,
    /// and a frame with more than 16 cameras indexes past the array.
    /// </summary>
    private float[] cameraWeights = new float[16];
    private SessionSnapshot snapshot;

    /// <summary>
    /// The collection initializer below adds keys one at a time, so two listed bones that report
    /// the same depth make the constructor throw ArgumentException.
    /// </summary>
    private Dictionary<int, BodyGroup> boneGroups;
    private Dictionary<BodyGroup, float> groupWeights;

    private SkinnedMeshBuilder2 meshBuilder;

    public BodyMassSolver(SessionSnapshot objPose, SkinnedMeshBuilder2 calculator)
    {

        // All five groups are added up front so the += and indexer reads in ComputeMass and
        // GetBoneWeight never meet a missing key.
        groupWeights = new Dictionary<BodyGroup, float>();
        groupWeights.Add(BodyGroup.Torso, 0);
        groupWeights.Add(BodyGroup.Head, 0);
        groupWeights.Add(BodyGroup.Arms, 0);
        groupWeights.Add(BodyGroup.Legs, 0);
        groupWeights.Add(BodyGroup.Feet, 0);

        snapshot = objPose;

        var character = objPose.GetSelectedCharacter();
        boneGroups = new Dictionary<int, BodyGroup>
        {
            { character.Root.GetDepth(), BodyGroup.Torso },
            { character.LowerSpine.GetDepth(), BodyGroup.Torso },
            { character.MiddleSpine.GetDepth(), BodyGroup.Torso },
            { character.Chest.GetDepth(), BodyGroup.Torso },
            { character.Neck.GetDepth(), BodyGroup.Head },
            { character.Head.GetDepth(), BodyGroup.Head },
            { character.LClavicle.GetDepth(), BodyGroup.Arms },
            { character.LShoulder.GetDepth(), BodyGroup.Arms },
            { character.LForearm.GetDepth(), BodyGroup.Arms },
            { character.LHand.GetDepth(), BodyGroup.Arms },
            { character.RClavicle.GetDepth(), BodyGroup.Arms },
            { character.RShoulder.GetDepth(), BodyGroup.Arms },
            { character.RForearm.GetDepth(), BodyGroup.Arms },
            { character.RHand.GetDepth(), BodyGroup.Arms },
            { character.LThigh.GetDepth(), BodyGroup.Legs },
            { character.LShin.GetDepth(), BodyGroup.Legs },
            { character.LFoot.GetDepth(), BodyGroup.Feet },
            { character.LToe.GetDepth(), BodyGroup.Feet },
            { character.RThigh.GetDepth(), BodyGroup.Legs },
            { character.RShin.GetDepth(), BodyGroup.Legs },
            { character.RFoot.GetDepth(), BodyGroup.Feet },
            { character.RToe.GetDepth(), BodyGroup.Feet },
        };
        meshBuilder = calculator;
    }

    public void ComputeMass(ExpansionLevels objTrackingData)
    {
        var track = objTrackingData.GetLastLevel();

        // Every group is zeroed so sums from an earlier call do not carry over.
        BodyGroup[] bins = groupWeights.Keys.ToArray();
        for (int i = 0; i < groupWeights.Count; i++)
        {
            groupWeights[bins[i]] = 0;
        }

        foreach (var p in track)
        {
            // Each last-level node adds half its squared radius to its group; a node whose
            // GetIndex value is not a key in boneGroups makes this lookup throw
            // KeyNotFoundException.
            BodyGroup bin = boneGroups[p.GetIndex()];
            groupWeights[bin] += p.GetGaussian().Radius * p.GetGaussian().Radius / 2;
        }
        float sum = groupWeights.Sum(x => x.Value) / 8;
        groupWeights[BodyGroup.Torso] = sum / groupWeights[BodyGroup.Torso];
        groupWeights[BodyGroup.Head] = sum / groupWeights[BodyGroup.Head];
        groupWeights[BodyGroup.Arms] = 2 * sum / groupWeights[BodyGroup.Arms];
        groupWeights[BodyGroup.Legs] = 2 * sum / groupWeights[BodyGroup.Legs];
        groupWeights[BodyGroup.Feet] = 2 * sum / groupWeights[BodyGroup.Feet];

        // The group weights GetBoneWeight reads are these fixed values: feet count three times as
        // much as torso, head or legs, and arms one and a half times.
        groupWeights[BodyGroup.Torso] = 1;
        groupWeights[BodyGroup.Head] = 1;
        groupWeights[BodyGroup.Arms] = 1.5f;
        groupWeights[BodyGroup.Legs] = 1;
        groupWeights[BodyGroup.Feet] = 3;

        meshBuilder.Initialize(objTrackingData, snapshot.GetSelectedCharacter(), snapshot.GetCameras().Count);
    }

    public float GetBoneWeight(GaussianTreeNode track, int cameraIdx)
    {
        // A sample the mesh builder has flagged for this camera contributes nothing; otherwise a
        // foot sample seen by a camera weighted 0.5 gets 3 × 0.5 = 1.5.
        if (meshBuilder.IsSampleFlagged(track, cameraIdx))
            return 0;

        return groupWeights[boneGroups[track.GetIndex()]] * cameraWeights[cameraIdx];
    }

    public void NormalizeWeights()
    {

        // Each camera's raw value is the squared width of the spine box in that view, so a camera
        // where the spine looks larger gets a larger raw value.
        for (int i = 0; i < snapshot.GetCameras().Count; i++)
        {
            var pos = ComputeSpineBounds.ComputeSpineBox(snapshot.GetSelectedCharacter(), snapshot.GetSelectedPose(), snapshot.GetCameras()[i]);
            cameraWeights[i] = pos.Width * pos.Width;
        }
        // Averages only the active entries; with no cameras, Average throws
        // InvalidOperationException.
        float avg = cameraWeights.Where((a, c) => c < snapshot.GetCameras().Count).Average();
        for (int i = 0; i < snapshot.GetCameras().Count; i++)
        {
            // Dividing the mean by each raw value gives cameras that see the spine small more
            // weight: widths 10 and 20 give raw 100 and 400, mean 250, so weights 2.5 and 0.625. A
            // zero width yields infinity.
            cameraWeights[i] = avg / cameraWeights[i];
        }
    }

    public void Solve()
    {
        // Camera weights are refreshed from the current pose before the mesh builder updates
        // positions.
        NormalizeWeights();
        meshBuilder.UpdatePositions(snapshot.GetSelectedCharacter(), snapshot.GetSelectedPose(), snapshot.GetCameras());
    }

    /// <summary>
    /// The five regions used as keys in both weight dictionaries.
    /// </summary>
    enum BodyGroup
    {
        Torso,
        Head,
        Arms,
        Legs,
        Feet
    }


}
