/*
 * Turns a depth image and a background image into two grids of short depth values for HeightGrid.
 * Each image goes through a shift-table correction pass and a camera-space pass on the GPU, and
 * the resulting positions are read back to the CPU. The renderer and effect are created lazily on
 * the first BuildCorrectionTables call because they need a ContentManager. The background grid is
 * rebuilt only when a different background texture object is passed. Dispose releases both GPU
 * helpers, and a later build recreates them.
 */
using System;
using System.Runtime.CompilerServices;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix.Optics;
using velveMex;

internal sealed class DepthLookupBuilder : IDisposable
{
  /// <summary>
  /// Private clone placed at the origin with no rotation, so positions come out relative to the
  /// camera itself and the caller's camera is never moved.
  /// </summary>
  private readonly Camera _camera;
  private readonly IDepthCorrectionShiftsTable _shiftsTable;
  private readonly HeightGrid _grid;
  /// <summary>
  /// One Vector4 per grid cell, read back from the camera-space target; it is reused on every call
  /// to avoid reallocating.
  /// </summary>
  private readonly Vector4[] _currentPositions;
  private readonly Vector4[] _backgroundPositions;
  private DepthCorrectionRenderer _correctionRenderer;
  private CameraSpaceEffect _cameraSpaceEffect;
  /// <summary>
  /// Reference of the background whose depths are currently in BaseHeights; it is compared by
  /// reference, so new contents written into the same texture object do not trigger a rebuild.
  /// </summary>
  private Texture2D _lastBackground;

  public DepthLookupBuilder(Camera camera, IDepthCorrectionShiftsTable shiftsTable)
  {
    _camera = camera.Clone();
    _camera.Position = Vector3.Zero;
    _camera.Rotation = Quaternion.Identity;
    _shiftsTable = shiftsTable;
    _grid = new HeightGrid(camera.ResolutionWidth, camera.ResolutionHeight, camera.HorizontalFieldOfViewInDegrees, camera.VerticalFieldOfViewInDegrees);
    _currentPositions = new Vector4[_grid.Width * _grid.Height];
    _backgroundPositions = new Vector4[_currentPositions.Length];
  }

  public void Dispose()
  {
    if (_cameraSpaceEffect != null)
    {
      _cameraSpaceEffect.Dispose();
      _cameraSpaceEffect = null;
    }
    if (_correctionRenderer != null)
    {
      _correctionRenderer.Dispose();
      _correctionRenderer = null;
    }
    // Clearing this forces the next build to recompute BaseHeights.
    _lastBackground = null;
  }

  /// <summary>
  /// Returns the live grid, the same instance that every BuildCorrectionTables call overwrites.
  /// </summary>
  public HeightGrid GetIntrinsics()
  {
    return _grid;
  }

  public void BuildCorrectionTables(Texture2DBase depthTexture, Texture2D backgroundTexture, ContentManager contentManager)
  {
    if (_correctionRenderer == null)
    {
      _correctionRenderer = new DepthCorrectionRenderer(contentManager, PixelFormats2.R32Float, _grid.Width, _grid.Height);
      _correctionRenderer.SetShiftsTable(_shiftsTable);
    }
    if (_cameraSpaceEffect == null)
    {
      _cameraSpaceEffect = new CameraSpaceEffect(contentManager, _grid.Width, _grid.Height);
    }

    // Depth is corrected first, then converted to camera-space positions, and only the Z component
    // is kept per cell.
    var corrected = _correctionRenderer.Render(depthTexture);
    _cameraSpaceEffect.RenderCamera(corrected, _camera);
    _cameraSpaceEffect.GetTarget().GetData(_currentPositions, 0, 0, false);
    for (int i = 0; i < _grid.Heights.Length; i++)
    {
      _grid.Heights[i] = ToDepth(_currentPositions[i].Z);
    }

    if (_lastBackground != backgroundTexture)
    {
      corrected = _correctionRenderer.Render(backgroundTexture);
      _cameraSpaceEffect.RenderCamera(corrected, _camera);
      _cameraSpaceEffect.GetTarget().GetData(_backgroundPositions, 0, 0, false);
      for (int i = 0; i < _grid.Heights.Length; i++)
      {
        _grid.BaseHeights[i] = ToDepth(_backgroundPositions[i].Z);
      }
      _lastBackground = backgroundTexture;
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static short ToDepth(float z)
  {
    // Depth in front of the camera has negative Z, so -z is tested against the open range between
    // threshold and scale; out-of-range values become 0. For example, an in-range z of -1.5 gives
    // (short)(-1500), so the stored values stay negative.
    if (-z > TextureShiftWriter.DefaultThreshold() && -z < TextureShiftWriter.DefaultScale)
      return (short)(z * 1000f);
    return 0;
  }
}
