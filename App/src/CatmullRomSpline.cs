/// <summary>
/// Spline evaluator whose velocities are scaled by the sampling rate.
/// </summary>
public sealed class CatmullRomSpline : SplineBase
{
    /// <summary>   The sampling rate. </summary>
    private readonly float SamplingRate;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sr">Sample rate.</param>
    public CatmullRomSpline(float sr)
    {
        SamplingRate = sr;
    }

    /// <summary>   Calculates the velocity.  </summary>
    /// <param name="i">    The index.  </param>
    /// <param name="velo"> The velocity.   </param>
    /// <param name="points">   List of points for this object.  </param>
    /// <returns>   The calculated velocity.    </returns>
    protected override System.Numerics.Quaternion ComputeSquadPoint(int i, System.Numerics.Quaternion velo, System.Numerics.Vector3[] points)
    {
        // Velocities are expressed per frame at 24 frames per unit; e.g. a sampling rate of 48
        // doubles them.
        var mul = SamplingRate / 24;
        // Needs i - 2 through i + 1 to exist; the caller has to keep i at least 2 and at most
        // Length - 2.
        return velo * SplineBase.Exponential(mul * (points[i - 2] - 3 * points[i - 1] + 3 * points[i] - points[i + 1]));
    }

    /// <summary>   Calculates the velocity.  </summary>
    /// <param name="i">        The index.  </param>
    /// <param name="points">   List of points for this object.  </param>
    /// <returns>   The calculated velocity.    </returns>
    protected override System.Numerics.Vector3 ComputeTangent(int i, System.Numerics.Vector3[] points)
    {
        var tan_r = -1f;
        // The point plus its zero-sum correction -1, 4, -6, 4, -1 scaled by SamplingRate / 24;
        // at SamplingRate 1 that is the weights -1, 4, 18, 4, -1 over 24. A constant point
        // sequence returns that point unchanged at any rate. Needs i - 2 through i + 2 to exist.
        return points[i] + (tan_r * points[i - 2] + 4f * points[i - 1] - 6f * points[i] + 4f * points[i + 1] - 1f * points[i + 2]) * (SamplingRate / 24f);
    }

    /// <summary>   Calculates the velocity.  </summary>
    /// <param name="i">        The index.  </param>
    /// <param name="points">   List of points for this object.  </param>
    /// <returns>   The calculated velocity.    </returns>
    protected override System.Numerics.Vector2 ComputeTangent(int i, System.Numerics.Vector2[] points)
    {
        var tan_r = -1f;
        return points[i] + (tan_r * points[i - 2] + 4f * points[i - 1] - 6f * points[i] + 4f * points[i + 1] - 1f * points[i + 2]) * (SamplingRate / 24f);
    }

    /// <summary>   Calculates the velocity.  </summary>
    /// <param name="i">        The index.  </param>
    /// <param name="points">   List of points for this object.  </param>
    /// <returns>   The calculated velocity.    </returns>
    protected override System.Numerics.Vector4 ComputeTangent(int i, System.Numerics.Vector4[] points)
    {
        var tan_r = -1f;
        return points[i] + (tan_r * points[i - 2] + 4f * points[i - 1] - 6f * points[i] + 4f * points[i + 1] - 1f * points[i + 2]) * (SamplingRate / 24f);
    }
}
