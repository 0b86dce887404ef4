/*
 * Keeps per-view arrays of 2D points, samples and source samples plus one transform per view,
 * sized views by entries, where the entry count is the length of the pair array given to the
 * constructor. Setters copy the first entry-count elements of their inputs into a view's slot.
 * SetViewData also derives a transform with PointCloudMath.ComputeCircle, runs the input samples
 * through Normalize with it and stores them as source samples along with that transform.
 * AllTransformsSet tells whether every view has a transform.
 */
using System;
using SharpDX;

/// <summary>
/// Stores points, samples and transforms for a series of views.
/// </summary>
public sealed class SampleStore
{
    /// <summary>
    /// Number of views.
    /// </summary>
    private readonly int size;

    /// <summary>
    /// Number of entries in each view.
    /// </summary>
    private readonly int numOfChannels;

    /// <summary>
    /// Points per view.
    /// </summary>
    private Vector2[][] values;

    /// <summary>
    /// Samples per view.
    /// </summary>
    private Vector32[][] models;

    /// <summary>
    /// Source samples per view.
    /// </summary>
    private Vector32[][] models3D;

    /// <summary>
    /// Transform per view.
    /// </summary>
    private IntrinsicsMatrix[] alignments;

    /// <summary>
    /// Only returned by GetSizes; its length fixes the entry count.
    /// </summary>
    private Tuple<int, int>[] imageMapping;

    /// <summary>
    /// Initializes a new instance of the <see cref="SampleStore"/> class.
    /// </summary>
    /// <param name="_size">Number of views.</param>
    /// <param name="paired">Entry sizes.</param>
    public SampleStore(int _size, Tuple<int, int>[] paired)
    {
        this.size = _size;
        // A null pair array throws here; the entry count equals the number of pairs.
        this.numOfChannels = paired.Length;
        SetImagePairs(paired);
        this.models = new Vector32[_size][];
        this.values = new Vector2[_size][];
        this.models3D = new Vector32[_size][];
        // All arrays are allocated up front; transforms start null until one of the setters
        // supplies them.
        for (int i = 0; i < _size; i++)
        {
            this.models[i] = new Vector32[GetEntryCount()];
            this.models3D[i] = new Vector32[GetEntryCount()];
            this.values[i] = new Vector2[GetEntryCount()];
        }
        this.alignments = new IntrinsicsMatrix[_size];
    }

    /// <summary>
    /// Gets the entry sizes.
    /// </summary>
    public Tuple<int, int>[] GetSizes()
    {
        return this.imageMapping;
    }

    private void SetImagePairs(Tuple<int, int>[] index)
    {
        this.imageMapping = index;
    }

    /// <summary>
    /// Gets number of entries per view.
    /// </summary>
    public int GetEntryCount()
    {
        return this.numOfChannels;
    }

    /// <summary>
    /// Gets number of views.
    /// </summary>
    public int GetViewCount()
    {
        return this.size;
    }

    /// <summary>
    /// Returns true when every view has a transform.
    /// </summary>
    public bool AllTransformsSet()
    {
        // Any null transform returns false; with zero views the loop is skipped and true is
        // returned.
        for (int i = 0; i < GetViewCount(); i++)
        {
            if (this.alignments[i] == null)
            {
                return false;
            }
        }
        return true;
    }

    public void SetViewData(int index, Vector2[] values, Vector32[] samples)
    {
        // Points and samples are copied before NormalizeAndStore runs, so the sample slot gets the
        // values as passed, while the source-sample slot gets entries of the same array after it
        // went through Normalize.
        CopyPoints(index, values);
        CopySamples(index, samples);
        NormalizeAndStore(index, samples);
    }

    public void SetSamples(int index, Vector2[] values, Vector32[] samples)
    {
        CopyPoints(index, values);
        CopySamples(index, samples);
    }

    private void NormalizeAndStore(int index, Vector32[] samples)
    {
        IntrinsicsMatrix transform = PointCloudMath.ComputeCircle(samples);
        PointCloudMath.Normalize(samples, transform);
        StoreSamples(index, samples, transform);
    }

    public void SetSamples(int index, Vector32[] samples)
    {
        SetSamples(index, samples, null);
    }

    public Vector2[] GetPoints(int index)
    {
        return this.values[index];
    }

    public void StoreSamples(int index, Vector32[] samples, IntrinsicsMatrix transform)
    {
        // Only the first numOfChannels entries are read; a shorter input array throws
        // IndexOutOfRangeException.
        for (int i = 0; i < this.numOfChannels; i++)
        {
            this.models3D[index][i] = samples[i];
        }
        this.alignments[index] = transform;
    }

    public void CopyPoints(int index, Vector2[] values)
    {
        for (int i = 0; i < this.numOfChannels; i++)
        {
            // Each point is rebuilt from its X and Y into the store's own array rather than
            // keeping the caller's array.
            this.values[index][i] = new Vector2(values[i].X, values[i].Y);
        }
    }

    public void CopySamples(int index, Vector32[] samples)
    {
        for (int i = 0; i < this.numOfChannels; i++)
        {
            this.models[index][i] = new Vector32(samples[i]);
        }
    }

    public void SetSamples(int index, ColumnVector[] samples, IntrinsicsMatrix transform)
    {
        // Each ColumnVector becomes a Vector32 that is normalized in the store; the transform
        // replaces any earlier one, null included.
        for (int i = 0; i < this.numOfChannels; i++)
        {
            this.models[index][i] = new Vector32(samples[i]);
            this.models[index][i].Normalize();
        }
        this.alignments[index] = transform;
    }

    public void SetTransform(int index, IntrinsicsMatrix alignment)
    {
        this.alignments[index] = alignment;
    }

    public IntrinsicsMatrix GetTransform(int index)
    {
        return this.alignments[index];
    }

    public Vector2 GetPoint(int index, int channel)
    {
        return this.values[index][channel];
    }

    public Vector32 GetSourceSample(int index, int channel)
    {
        return this.models3D[index][channel];
    }

    public Vector32 GetSample(int index, int channel)
    {
        return this.models[index][channel];
    }

    public Vector32 GetSampleNormalized(int index, int channel)
    {
        Vector32 sample = GetSample(index, channel);
        // Only a sample whose Z is not exactly 1 is normalized, and that happens on a new
        // Vector32, so the stored sample is left as it was.
        if (sample.GetZ() != 1d)
        {
            sample = new Vector32(sample);
            sample.Normalize();
        }
        return sample;
    }

    public Vector32[] GetSamples(int index)
    {
        // Returns the stored array itself, so changes made by the caller alter the store.
        return this.models[index];
    }
}
