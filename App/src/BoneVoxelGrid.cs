/*
 * Builds a uniform voxel grid around a posed character and records, for each voxel, which bone
 * spheres lie near it, then uploads that table to a GPU buffer. Rebuild drives the whole path: it
 * copies the selected character's proportions, derives the voxel size from its height, clears the
 * buckets, moves each bone sphere into world space with the pose's absolute bone transforms, tests
 * every voxel against every sphere, gathers bucket statistics and packs the buckets into a flat
 * uint array. The sphere copies, transform array and bucket lists are shared state that each step
 * rewrites in turn.
 */
using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;

/// <summary>
/// Grid cells are stored flat as x*dim*dim + y*dim + z, centred on the pose translation.
/// </summary>
public sealed class BoneVoxelGrid : IDisposable
{
    private readonly GraphicsDevice m_device;
    private readonly Character3D m_dstCharacter;
    private readonly BoneSphere[] m_srcBones;
    /// <summary>
    /// World-space copies of m_srcBones for the current pose; the originals stay in bone-local
    /// space so repeated rebuilds never apply a transform twice.
    /// </summary>
    private readonly BoneSphere[] m_srcBonesModified;
    private readonly int m_numSrcBones;
    private readonly Matrix[] m_absTransforms;
    /// <summary>
    /// One bucket per voxel; null means no sphere reached that voxel.
    /// </summary>
    private readonly List<int>[] m_gridItems;
    /// <summary>
    /// Packed form of m_gridItems, m_gridElemSize uints per voxel, copied into m_gridBuffer.
    /// </summary>
    private readonly uint[] m_gridData;
    private readonly Buffer<uint> m_gridBuffer;
    private float m_dstBodyHeight;
    private int m_maxBucketSize;
    private readonly int m_gridDim;
    private readonly int m_gridElemSize;
    private float m_avgBucketSize;
    private float m_gridStepXYZ;
    private float m_gridS;
    private int m_occNumBuckets;
    private int m_numGridBuckets;

    public void Dispose()
    {
        DisposableHelper.SafeDispose(m_gridBuffer);
    }

    public void Rebuild(SessionSnapshot snapshot)
    {
        m_dstCharacter.CopyProportionsFrom(snapshot.GetSelectedCharacter());

        // The grid spans 1.5 times the character height per axis; for example, height 2 and
        // m_gridDim 4 give a span of 3, a step of 0.75 and m_gridS of about 0.65.
        m_dstBodyHeight = m_dstCharacter.Height * 1.5f;
        m_gridStepXYZ = m_dstBodyHeight / m_gridDim;
        // Half of a voxel's space diagonal, the radius of a sphere enclosing one voxel cube.
        m_gridS = 0.5f * m_gridStepXYZ * (float)Math.Sqrt(3);

        // Must come first, because the fill step appends to any list already present.
        ResetGridData();
        FillDstSkeleton(snapshot.GetSelectedPose());
        CalcGridStats();
        FillGridBuffer();
    }

    private void ResetGridData()
    {
        for (int i = 0; i < m_gridItems.Length; i++)
        {
            m_gridItems[i] = null;
        }

        m_maxBucketSize = 0;
        m_avgBucketSize = 0;
        m_numGridBuckets = 0;
        m_occNumBuckets = 0;
    }

    private void FillDstSkeleton(Pose3D pose)
    {
        m_dstCharacter.CopyAbsoluteBoneTransformsTo(pose, m_absTransforms);

        {
            int parent;
            for (int c = 0; c < m_numSrcBones; c++)
            {
                BoneSphere source = m_srcBones[c];

                parent = source.BoneIndex;

                source.Position = Vector3.TransformCoordinate(source.Position, m_absTransforms[parent]);

                // BoneSphere is a struct, so source is a copy and m_srcBones keeps its local
                // position.
                m_srcBonesModified[c] = source;
            }
        }

        for (int x = 0; x < m_gridDim; x++)
        {
            for (int y = 0; y < m_gridDim; y++)
            {
                for (int z = 0; z < m_gridDim; z++)
                {
                    UpdateDstSkeleton(pose, x, y, z);
                }
            }
        }
    }

    private void UpdateDstSkeleton(Pose3D pose, int x, int y, int z)
    {
        int index = x * m_gridDim * m_gridDim
                   + y * m_gridDim
                   + z;

        Vector3 voxel = new Vector3();
        // Voxel centre offset from the grid middle; with m_gridDim 4 and step 0.75, x = 0 gives
        // (0.5 - 2) * 0.75 = -1.125.
        voxel.X = (0.5f + x - m_gridDim / 2) * m_gridStepXYZ;
        voxel.Y = (0.5f + y - m_gridDim / 2) * m_gridStepXYZ;
        voxel.Z = (0.5f + z - m_gridDim / 2) * m_gridStepXYZ;
        voxel += pose.Translation;

        float srcBoneRadAdd = 0;

        for (int i = 0; i < m_numSrcBones; i++)
        {
            BoneSphere srcBone = m_srcBonesModified[i];

            float dist = Vector3.Distance(srcBone.Position, voxel);
            // A sphere is listed when three times its radius plus the voxel's enclosing radius
            // exceeds the centre distance, so spheres merely near a voxel still count.
            float limit = (srcBone.Radius * 3) + m_gridS + srcBoneRadAdd;

            if (dist < limit)
            {
                if (m_gridItems[index] == null)
                {
                    m_gridItems[index] = new List<int>();
                }

                m_gridItems[index].Add(i);
            }
        } // for
    }

    private void AddToGrid(Pose3D pose)
    {
        m_dstCharacter.CopyAbsoluteBoneTransformsTo(pose, m_absTransforms);

        {
            int parent;
            for (int c = 0; c < m_numSrcBones; c++)
            {
                BoneSphere source = m_srcBones[c];

                parent = source.BoneIndex;

                source.Position = Vector3.TransformCoordinate(source.Position, m_absTransforms[parent]);

                m_srcBonesModified[c] = source;
            }
        }

        for (int c = 0; c < m_numSrcBones; c++)
        {
            BoneSphere src = m_srcBonesModified[c];
            Vector3 voxel = src.Position;
            float radius = src.Radius;

            AddSphere(voxel, radius, pose, c);
        }
    }

    private Vector3 GetGridPosition(Vector3 point, Pose3D pose)
    {
        // Converts to grid units relative to the pose translation, matching the centring used in
        // UpdateDstSkeleton.
        Vector3 res = point - pose.Translation;
        res /= m_gridStepXYZ;

        return res;
    }

    private int TranslateIntoGridPos(Vector3 point)
    {
        // Points outside half the grid size on any axis fall back to bucket 0.
        if (Math.Abs(point.X) > m_gridDim / 2 || Math.Abs(point.Y) > m_gridDim / 2 || Math.Abs(point.Z) > m_gridDim / 2)
        {
            return 0;
        }

        // Rounding picks the nearest cell index; with m_gridDim 4, a point at (-1, 0, 1) maps to
        // cell (1, 2, 3), index 16 + 8 + 3 = 27.
        int x = m_gridDim / 2 + (int)Math.Round(point.X);
        int y = m_gridDim / 2 + (int)Math.Round(point.Y);
        int z = m_gridDim / 2 + (int)Math.Round(point.Z);

        int index = x * m_gridDim * m_gridDim
                   + y * m_gridDim
                   + z;

        return index;
    }

    private void AddSphere(Vector3 point, float radius, Pose3D pose, int sphereIndex)
    {
        point = GetGridPosition(point, pose);

        int index = TranslateIntoGridPos(point);

        if (m_gridItems[index] == null)
        {
            m_gridItems[index] = new List<int>();
        }

        m_gridItems[index].Add(sphereIndex);
    }

    private void CalcGridStats()
    {
        m_maxBucketSize = 0;
        m_avgBucketSize = 0;
        m_numGridBuckets = 0;
        m_occNumBuckets = 0;

        for (int i = 0; i < m_gridItems.Length; i++)
        {
            if (m_gridItems[i] != null)
            {
                m_numGridBuckets++;
                m_avgBucketSize += m_gridItems[i].Count;
                m_maxBucketSize = Math.Max(m_maxBucketSize, m_gridItems[i].Count);
            }
        }

        m_avgBucketSize /= m_numGridBuckets;

        for (int i = 0; i < m_gridItems.Length; i++)
        {
            // Counts buckets holding more than half of the largest bucket's sphere count.
            if (m_gridItems[i] != null && m_gridItems[i].Count > 0.5f * m_maxBucketSize)
            {
                m_occNumBuckets++;
            }
        }
    }

    private void FillGridBuffer()
    {
        Array.Clear(m_gridData, 0, m_gridData.Length);

        for (int i = 0; i < m_gridItems.Length; i++)
        {
            if (m_gridItems[i] != null)
            {
                int gridOffset = i * m_gridElemSize;
                // The first uint of each block is the full sphere count, even when only
                // m_gridElemSize - 1 indices fit; with a block size of 8 and 10 spheres it stores
                // 10, then the first 7 indices.
                m_gridData[gridOffset] = (uint)m_gridItems[i].Count;

                for (int j = 0; (j < m_gridItems[i].Count) && (j < m_gridElemSize - 1); j++)
                {
                    m_gridData[gridOffset + 1 + j] = (uint)m_gridItems[i][j];
                }
            }
        }

        // Discard replaces the buffer's whole contents with the cleared and refilled array.
        m_gridBuffer.SetData(m_gridData, 0, 0, 0, SetDataOptions.Discard);
    }

    /// <summary>
    /// A bone-attached sphere: Position is local to bone BoneIndex in m_srcBones and world-space in
    /// m_srcBonesModified.
    /// </summary>
    private struct BoneSphere
    {
        public int BoneIndex;
        public Vector3 Position;
        public float Radius;
    }
}
