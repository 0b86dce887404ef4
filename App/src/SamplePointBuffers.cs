/*
 * Gathers the non-black regions of each camera's Gaussian overlay into one packed array of sample
 * points and uploads it to GPU buffers together with a table of per-camera start offsets. Populate
 * fills both buffers camera by camera, then records the point count and a density figure that the
 * getters report. A camera's points run from its offset to the next camera's offset, or to the
 * point count for the last camera. Dispose releases both GPU buffers.
 */
using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;


public sealed class SamplePointBuffers : IDisposable
{
    GraphicsDevice graphicsDevice;
    public readonly int CameraCount;
    SharpDX.Toolkit.Graphics.Buffer pointBuffer;
    /// <summary>
    /// CPU copy of the packed points, reused by every Populate call and not cleared between calls.
    /// </summary>
    SamplePointBuffers.SamplePoint[] points;
    uint[] offsets;
    int pointCount;
    Buffer<uint> offsetBuffer;
    int stride;
    double density;
    int sizeX;
    int sizeY;

    public SharpDX.Toolkit.Graphics.Buffer GetPointBuffer()
    {
        var buffer = this.pointBuffer;
        return buffer;
    }


    public uint[] GetOffsets()
    {
        return this.offsets;
    }


    public int GetPointCount()
    {
        var count = this.pointCount;
        return count;
    }


    void SetPointCount(int value)
    {
        this.pointCount = value;
    }


    public Buffer<uint> GetOffsetBuffer()
    {
        var buffer = this.offsetBuffer;
        return buffer;
    }


    void SetOffsetBuffer(Buffer<uint> value)
    {
        this.offsetBuffer = value;
    }


    public int GetStride()
    {
        return this.stride;
    }


    void SetStride(int value)
    {
        this.stride = value;
    }


    public double GetDensity()
    {
        return this.density;
    }


    void SetDensity(double value)
    {
        this.density = value;
    }


    public int GetSizeX()
    {
        return this.sizeX;
    }


    public int GetSizeY()
    {
        return this.sizeY;
    }

    /// <summary>
    /// Gathers the non-black overlay regions of each camera into one packed point list. offsets[c]
    /// is where camera c's points start.
    /// </summary>
    public void Populate(Texture2DBase[] textures, Character3D character, ExpansionLevels levels, Pose3D pose, List<Camera> cameras)
    {
        GaussianOverlay.Region region = default(GaussianOverlay.Region);
        this.graphicsDevice.Clear(this.pointBuffer, SharpDX.Int4.Zero);

        this.offsets[0] = 0;
        uint count = 0;
        // The loop runs over textures, so cameras must have at least as many entries, and points
        // must be long enough for every non-zero region of all cameras.
        for (int cameraIndex = 0; cameraIndex < textures.Length; cameraIndex++)
        {
            var overlay = new GaussianOverlay(textures[cameraIndex], character, levels, pose, cameras[cameraIndex]);
            overlay.Advance();

            foreach (var current in overlay.GetRegions())
            {
                region = current;
                // Regions with zero colour add no point and leave no gap in the list.
                if (region.Color == SharpDX.Color.Zero)
                {
                    continue;
                }
                // Position holds the region colour as a vector. With sizeX 320, a region of size
                // 64 gets weight (64 / 640)² = 0.01, and X = 160 gives U = 0.5.
                this.points[count] = new SamplePoint
                {
                    Position = region.Color.ToVector3(),
                    Weight = (float) Math.Pow((double)region.Size / (sizeX * 2), 2),
                    Uv = new Vector2
                    {
                        X = (float)region.X / (float)sizeX, Y = (float)region.Y / (float)sizeY
                    }
                };
                count++;
            }

            // The start of the next camera is recorded after each camera except the last, so
            // offsets holds CameraCount entries, starting at 0.
            if (cameraIndex < this.CameraCount - 1)
            {
                this.offsets[cameraIndex + 1] = count;
            }
        }

        // The whole array is uploaded; only the first count entries come from this call, and the
        // rest keep values from earlier calls.
        this.GetPointBuffer().SetData(this.points, 0, 0, 0, SetDataOptions.Discard);

        this.SetPointCount((int)count);
        // Density is view pixels per point over all cameras. It is infinite if no
        // region produced a point.
        this.SetDensity((double)this.sizeX * this.sizeY * this.CameraCount / (this.GetPointCount()));

        this.GetOffsetBuffer().SetData(this.offsets, 0, 0, 0, SetDataOptions.Discard);
    }

    public void Dispose()
    {
        // The point buffer is set to null after disposal, so a second Dispose skips it; the offset
        // buffer is disposed on every call.
        if ((this.pointBuffer != null))
        {
            this.pointBuffer.Dispose();
            this.pointBuffer = null;
        }

        this.GetOffsetBuffer().Dispose();
    }

    public struct SamplePoint
    {
        public Vector3 Position;

        public float Weight;

        public Vector2 Uv;
    }
}
