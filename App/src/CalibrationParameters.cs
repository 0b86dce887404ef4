/*
 * Holds a camera's image size, rotation, optional focal lengths and depth-to-color approximation,
 * and derives an equivalent camera description with no rotation. CreateRotated builds a new
 * instance whose rotation is None. It swaps width/height and focal X/Y when the stored rotation
 * requires it. It then moves the rotation into a copy of the approximation's coordinate rotator.
 */
using System;

using velveMex;

public sealed class CalibrationParameters
{
    private int width;
    private int height;

    private VideoRotation rotation;

    private double? focalX;
    private double? focalY;

    private IDepthToColorApproximation approximation;

    public int GetWidth() => this.width;
    public void SetWidth(int value) { this.width= value; }

    public int GetHeight() => this.height;
    public void SetHeight(int value) { this.height= value; }

    public VideoRotation GetRotation() => this.rotation;
    public void SetRotation(VideoRotation value) { this.rotation= value; }

    public double? GetFocalX() => this.focalX;
    public void SetFocalX(double? value) { this.focalX= value; }

    public double? GetFocalY() => this.focalY;
    public void SetFocalY(double? value) { this.focalY= value; }

    public IDepthToColorApproximation GetApproximation() => this.approximation;
    public void SetApproximation(IDepthToColorApproximation value) { this.approximation= value; }

    /// <summary>
    /// Returns a fresh instance and leaves this one unchanged; e.g. a 640x480 camera whose rotation
    /// needs a swap yields 480x640, with focal X and Y exchanged the same way.
    /// </summary>
    public CalibrationParameters CreateRotated()
    {
        CalibrationParameters transformedCamera= new CalibrationParameters();

        transformedCamera.SetRotation(VideoRotation.None);

        (int rotatedWidth, int rotatedHeight)= this.GetRotation().SwapHorizontalAndVerticalIfNeeded(this.GetWidth(), this.GetHeight());
        transformedCamera.SetWidth(rotatedWidth);
        transformedCamera.SetHeight(rotatedHeight);

        (double? rotatedFocalX, double? rotatedFocalY)= this.GetRotation().SwapHorizontalAndVerticalIfNeeded(this.GetFocalX(), this.GetFocalY());
        transformedCamera.SetFocalX(rotatedFocalX);
        transformedCamera.SetFocalY(rotatedFocalY);

        if (this.GetApproximation() == null)
        {
            transformedCamera.SetApproximation(null);
        }
        else
        {
            if (this.GetApproximation().CoordinatesRotator!=null && this.GetApproximation().CoordinatesRotator.Rotation!=VideoRotation.None && this.GetRotation()!=VideoRotation.None)
            {
                throw new InvalidOperationException();
            }

            DepthToColorApproximation rotatedApproximation= new DepthToColorApproximation(this.GetApproximation());
            // The camera rotation moves into the copied approximation's rotator, so coordinates
            // are still rotated even though the new camera reports None.
            rotatedApproximation.CoordinatesRotator= CoordinatesRotators.Get(this.GetRotation());
            transformedCamera.SetApproximation(rotatedApproximation);
        }

        return transformedCamera;
    }
}
