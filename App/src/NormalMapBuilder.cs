using System;

using zalleLixMath;

internal sealed class NormalMapBuilder
{
  #region Private Fields

  public readonly int Width;
  public readonly int Height;

  private readonly int _windowSize;

  private readonly Vector3d[] _floorPoints;
  private readonly Vector3d[] _floorNormals;

	#endregion Private Fields

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="NormalMapBuilder" /> class.
  /// </summary>
  public NormalMapBuilder(int width, int height, int windowSize)
  {
    if (width < 1)
      throw new ArgumentOutOfRangeException("Width");

    if (height < 1)
      throw new ArgumentOutOfRangeException("Height");

    if (windowSize < 1)
      throw new ArgumentOutOfRangeException("WindowSize");

    Width = width;
    Height = height;

    _windowSize = windowSize;

    _floorPoints = new Vector3d[width * height];
    _floorNormals = new Vector3d[width * height];
  }

	#endregion Constructors

  #region Public Methods

  public void ComputeNormals(HeightGrid frame)
  {
    if (frame == null)
      throw new ArgumentException("frame");

    if (frame.Width != Width)
      throw new ArgumentOutOfRangeException("frame.Width");

    if (frame.Height != Height)
      throw new ArgumentOutOfRangeException("frame.Height");

    // Fill in Floor Point Cloud
    for (int c = 0, cy = 0; cy < Height; cy++)
    {
      for (int cx = 0; cx < Width; c++, cx++)
      {
        _floorPoints[c] = frame.HasSmallDeviation(c) ? Vector3d.Zero : frame.GetPoint(cx, cy);
      }
    }

    // LeastSquares
    int twindowSize = _windowSize * 2 + 1;
    Vector3d[] selectionPoints = new Vector3d[twindowSize * twindowSize];

    for (int cy = _windowSize; cy < Height - _windowSize; cy++)
    {
      int c = cy * Width + _windowSize;

      for (int cx = _windowSize; cx < Width - _windowSize; cx++, c++)
      {
        int vectorsCount = 0;

        if (_floorPoints[c] != Vector3d.Zero)
        {
          for (int dy = -_windowSize; dy <= _windowSize; dy++)
          {
            int cw = c + dy * Width - _windowSize;

            for (int dx = -_windowSize; dx <= _windowSize; dx++, cw++)
            {
              Vector3d floorPoint = _floorPoints[cw];

              if (floorPoint != Vector3d.Zero)
              {
                selectionPoints[vectorsCount] = floorPoint;
                vectorsCount++;
              }
            }
          }
        }

        if (vectorsCount > selectionPoints.Length / 3)
        {
          LeastSquareRoot.Result3dZ result = LeastSquareRoot.ApplyFor3dZ(
            selectionPoints, null, vectorsCount);

          Vector3d floorNormal = new Vector3d(result.CoeffX, result.CoeffY, -1);
          floorNormal = floorNormal.Normalize();

          _floorNormals[c] = floorNormal;
        }
        else
        {
          _floorNormals[c] = Vector3d.Zero;
        }
      }
    }
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public Vector3d GetNormal(int quadrantIndex)
  {
    return _floorNormals[quadrantIndex];
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
  public Vector3d GetNormal(int x, int y)
  {
    return _floorNormals[x + y * Width];
  }

	#endregion Public Methods
}
