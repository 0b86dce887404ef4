/*
 * Reads the per-camera point images of a multi-camera renderer into one array and groups each 8×8
 * pixel tile into a cluster. Each cluster drops its farthest points until it fits within a radius,
 * then one weighted center per surviving cluster is written to a GPU buffer, followed by every
 * dropped point. UploadToBuffer drives the pass, and BuildOutput runs reset, fill, fit and emit in
 * that order. All clusters share the outliers list as their overflow. A point counts only when its
 * W is positive.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class PointCloudClusterer : IDisposable
{
    public uint GetVisibleCount()
    {
        return (uint)this.visibleCount;
    }

    public void Dispose()
    {
        this.VectorBuffer.Dispose();
    }

    /// <summary>
    /// Every cluster is given the same outliers list, so points dropped by any cluster collect in
    /// one place.
    /// </summary>
    private void InitializeClusters()
    {
        for (int i = 0; i < this.clusters.Length; i++)
        {
            this.clusters[i] = new PointCloudClusterer.PointCluster();
            this.clusters[i].overflow = this.outliers;
        }
        this.clusterCount = 0;
    }

    private void FillClusters()
    {
        // The tile grid truncates: a width of 100 gives 12 tiles covering 96 columns, so the last
        // 4 columns are never sampled.
        int num = this.renderer.GetWidth() / 8;
        int num2 = this.renderer.GetHeight() / 8;
        for (int i = 0; i < this.renderer.CameraCount; i++)
        {
            for (int j = 0; j < num2; j++)
            {
                for (int k = 0; k < num; k++)
                {
                    // Clusters are ordered by camera, then tile row, then tile column.
                    int num3 = i * num * num2 + num * j + k;
                    PointCloudClusterer.PointCluster cluster = this.clusters[num3];
                    int index = 0;
                    for (int l = 0; l < 8; l++)
                    {
                        for (int m = 0; m < 8; m++)
                        {
                            int num4 = 0;
                            // Pixels are laid out by camera, then row, then column. Example: width
                            // 64, height 48, camera 1, tile (2, 3), l = 1, m = 5 gives 3072 +
                            // 64×17 + 29 = 4189.
                            num4 += i * this.renderer.GetWidth() * this.renderer.GetHeight();
                            num4 += this.renderer.GetWidth() * (j * 8 + l);
                            num4 += k * 8 + m;
                            cluster.samples[index] = this.allPoints[num4];
                            index++;
                        }
                    }
                }
            }
        }
    }

    private void FitClusters()
    {
        for (int i = 0; i < this.clusters.Length; i++)
        {
            this.clusters[i].Fit();
        }
    }

    /// <summary>
    /// Averages are taken over non-empty clusters only. Fill becomes the fraction of a 64-pixel
    /// tile: clusters of 32 and 48 give 40 / 64 = 0.625.
    /// </summary>
    private void ComputeStatistics()
    {
        this.clusterCount = 0;
        this.averageRadius = 0f;
        this.averageFill = 0f;
        for (int i = 0; i < this.clusters.Length; i++)
        {
            if (this.clusters[i].sampleCount > 0)
            {
                this.averageRadius += this.clusters[i].bounds.Radius;
                this.averageFill += this.clusters[i].sampleCount;
                this.clusterCount++;
            }
        }
        this.averageRadius /= clusterCount;
        this.averageFill /= clusterCount;
        this.averageFill /= 64f;
    }

    private void ResetClusters()
    {
        this.outliers.Clear();
        for (int i = 0; i < this.clusters.Length; i++)
        {
            this.clusters[i].Reset();
        }
        this.clusterCount = 0;
        this.averageRadius = 0f;
        this.averageFill = 0f;
    }

    /// <summary>
    /// Camera i's image is copied in at offset i × frame length, matching the layout FillClusters
    /// reads.
    /// </summary>
    public void UploadToBuffer()
    {
        for (int i = 0; i < this.renderer.CameraCount; i++)
        {
            this.renderer.GetTarget().GetData<Vector4>(this.frameData, i, 0, false);
            Array.Copy(this.frameData, 0, this.allPoints, i * this.frameData.Length, this.frameData.Length);
        }
        this.BuildOutput();
        this.VectorBuffer.SetData(this.outputPoints, 0, 0, 0, SetDataOptions.Discard);
    }

    /// <summary>
    /// The output is cleared first, so entries past visibleCount are zero. Each center carries the
    /// summed weight in W, and outliers follow the centers.
    /// </summary>
    private void BuildOutput()
    {
        this.ResetClusters();
        this.FillClusters();
        this.FitClusters();
        this.ComputeStatistics();
        this.visibleCount = 0;
        Array.Clear(this.outputPoints, 0, this.outputPoints.Length);
        for (int i = 0; i < this.clusters.Length; i++)
        {
            PointCloudClusterer.PointCluster cluster = this.clusters[i];
            if (cluster.sampleCount > 0)
            {
                Vector4 vector = new Vector4(cluster.bounds.Center, cluster.weightSum);
                this.outputPoints[this.visibleCount] = vector;
                this.visibleCount++;
            }
        }
        for (int j = 0; j < this.outliers.Count; j++)
        {
            this.outputPoints[this.visibleCount + j] = this.outliers[j];
        }
        this.visibleCount += this.outliers.Count;
    }

    /// <summary>
    /// Compacts positive-W points to the front. The write index never passes the read index, so
    /// zeroing slot i before the copy cannot erase a point that was already kept.
    /// </summary>
    private void CopyValidPoints()
    {
        this.visibleCount = 0;
        for (int i = 0; i < this.PointCount; i++)
        {
            this.outputPoints[i] = Vector4.Zero;
            if (this.allPoints[i].W > 0f)
            {
                this.outputPoints[this.visibleCount++] = this.allPoints[i];
            }
        }
    }

    public readonly int PointCount;

    private int visibleCount;

    private readonly GraphicsDevice device;

    private readonly MultiCameraRenderer2 renderer;

    private readonly Vector4[] frameData;

    private readonly Vector4[] allPoints;

    private readonly Vector4[] outputPoints;

    public readonly Buffer<Vector4> VectorBuffer;

    private readonly PointCloudClusterer.PointCluster[] clusters;

    private readonly System.Collections.Generic.List<Vector4> outliers;

    private int clusterCount;

    private float averageRadius;

    private float averageFill;

    /// <summary>
    /// One slot for each pixel of an 8×8 tile. A slot with W of 0 or less is empty.
    /// </summary>
    private sealed class PointCluster
    {
        public PointCluster()
        {
            this.samples = new Vector4[64];
        }

        public override string ToString()
        {
            string text = "Radius: ";
            return text + this.bounds.Radius.ToString() + " Count: " + this.sampleCount.ToString();
        }

        public void Reset()
        {
            for (int i = 0; i < this.samples.Length; i++)
            {
                this.samples[i] = Vector4.Zero;
            }
            this.bounds.Center = Vector3.Zero;
            this.bounds.Radius = 0f;
            this.sampleCount = 0;
            this.weightSum = 0f;
            // -1 marks that no farthest sample has been found.
            this.farthestIndex = -1;
        }

        /// <summary>
        /// Each pass moves the farthest sample to overflow until the radius is at most 0.05. If
        /// fewer than 8 samples remain, they all go to overflow and the cluster is emptied.
        /// Example: 10 points minus 3 far ones leaves 7, which are all moved.
        /// </summary>
        public void Fit()
        {
            this.UpdateBounds();
            while (this.bounds.Radius > this.RadiusTolerance)
            {
                this.RemoveFarthest();
                this.UpdateBounds();
            }
            if (this.sampleCount < this.MinSamples)
            {
                for (int i = 0; i < this.samples.Length; i++)
                {
                    if (this.samples[i].W > 0f)
                    {
                        this.overflow.Add(this.samples[i]);
                    }
                }
                this.Reset();
            }
        }

        /// <summary>
        /// The center is the unweighted mean of the present samples; W only adds to weightSum. On
        /// ties the first index is kept, because the comparison is strict.
        /// </summary>
        private void UpdateBounds()
        {
            Vector3 vector = Vector3.Zero;
            this.sampleCount = 0;
            this.weightSum = 0f;
            for (int i = 0; i < this.samples.Length; i++)
            {
                if (this.samples[i].W > 0f)
                {
                    Vector4 vector2 = this.samples[i];
                    vector += new Vector3(vector2.X, vector2.Y, vector2.Z);
                    this.weightSum += vector2.W;
                    this.sampleCount++;
                }
            }
            vector /= sampleCount;
            this.bounds.Center = vector;
            float num = 0f;
            this.farthestIndex = -1;
            for (int j = 0; j < this.samples.Length; j++)
            {
                if (this.samples[j].W > 0f)
                {
                    Vector4 vector3 = this.samples[j];
                    Vector3 vector4 = new Vector3(vector3.X, vector3.Y, vector3.Z);
                    float num2 = Vector3.Distance(vector, vector4);
                    if (num2 > num)
                    {
                        num = num2;
                        this.farthestIndex = j;
                    }
                }
            }
            this.bounds.Radius = num;
        }

        /// <summary>
        /// Zeroing the slot makes W 0, which marks it empty for UpdateBounds.
        /// </summary>
        private void RemoveFarthest()
        {
            Vector4 vector = this.samples[this.farthestIndex];
            this.samples[this.farthestIndex] = Vector4.Zero;
            this.overflow.Add(vector);
        }

        public Vector4[] samples;

        public BoundingSphere bounds;

        public int sampleCount;

        public float weightSum;

        public System.Collections.Generic.List<Vector4> overflow;

        private int farthestIndex;

        public readonly int MinSamples = 8;

        public readonly float RadiusTolerance = 0.05f;
    }
}
