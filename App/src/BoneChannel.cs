using System;
using System.Collections.Generic;
using System.Text;

// The BoneChannel class holds the data for a bone that we'll be animating.
// It has a name field, and stores an array of values over a given number of frames
// for every component of the bone, looked up by component name or index.
public sealed class BoneChannel
{
    // Accessible Properties
    public string BoneName { get; private set; }
    public int EndFrame { get; private set; }

    // private fields
    private BoneMetric Source;
    private List<float[]> BonePositions;
    private List<string> BoneNames; // will allow me to lookup BonePositions by name since these should match with the indices
    private int StartFrame;

    // set accessible properites in constructor
    public BoneChannel(string boneName, BoneMetric source, int startFrame, int endFrame)
    {
        BoneName = boneName;
        // Source must be set before the lists are built, because GetTrackCount reads it.
        setSource(source);
        setStartFrame(startFrame);
        EndFrame = endFrame;

        // initialize the internal lists and and arrays
        BonePositions = new List<float[]>(GetTrackCount());
        BoneNames = new List<string>(GetTrackCount());
        
        // BonePositions[i] and BoneNames[i] describe the same component, which lets the name
        // indexer map a name to its array by position.
        for (int i = 0; i < GetTrackCount(); i++)
        {
            BonePositions.Add(new float[GetFrameCount()]);
            BoneNames.Add(GetSource().GetComponentName(i));
        }


    }

    #region getter-esqure methods

    public int GetFrameCount()
    {
        // Both ends are inclusive, so StartFrame 10 and EndFrame 14 give 5 frames. An EndFrame
        // below StartFrame - 1 gives a negative count, and allocating the arrays then throws.
        return (this.EndFrame - GetStartFrame()) + 1;
    }

    public int GetTrackCount()
    {
        return GetSource().GetComponentCount();
    }

    public int GetStartFrame()
    {
        return StartFrame;
    }

    private void setStartFrame(int startFrame)
    {
        StartFrame = startFrame;
    }

    public BoneMetric GetSource()
    {
        return Source;
    }

    private void setSource(BoneMetric source)
    {
        this.Source = source;
    }

    #endregion

    #region internal point accesors

    /// <summary>
    /// This is a linear scan, so with duplicate component names the first match wins. An unknown
    /// name throws rather than returning null.
    /// </summary>
    public float[] this[string name]
    {
        get
        {
            for (int i = 0; i < this.GetTrackCount(); i++)
            {
                if (this.BoneNames[i] == name)
                    return BonePositions[i];
            }
            throw new ApplicationException(ResourceStrings4.GetString(-194559485) + name + ResourceStrings4.GetString(-194558356));
        }
    }

    public float[] this[int index]
    {
        get
        {
            if (index < 0 || index >= this.GetTrackCount())
                throw new ArgumentException(ResourceStrings4.GetString(-194559468));
            else return BonePositions[index];
        }
    }

    public float GetValue(int index, int frame)
    {
        // The frame is an absolute frame number, shifted by StartFrame; with StartFrame 10, frame
        // 12 reads element 2.
        if (frame < this.GetStartFrame() || frame > this.EndFrame)
            throw new ArgumentException(ResourceStrings4.GetString(-194559416));
        return this[index][frame - this.GetStartFrame()];
    }

    public string GetTrackName(int index)
    {
        // Reads the name from the source each time, not from the list copied in the constructor.
        return this.GetSource().GetComponentName(index);
    }

    #endregion
}
