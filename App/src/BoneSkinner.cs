using System;
using System.Collections.Generic;

using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

using evveTix.CharacterAnimation;

public sealed class BoneSkinner : IDisposable, IBufferProvider
{
  #region Private Fields

  private Buffer<Quaternion> _boneRotations;
  private Buffer<Matrix> _boneOffsets;

  private readonly Effect _effect;
  private readonly GraphicsDevice _device;

  private readonly int _batchSize;
  private readonly Character3D _character;
  private readonly int _bonesCount;

  private readonly Vector4[] _offsets;
  private readonly Quaternion[] _rotations;

  private bool _isRotationBufferOverridden;
  private int _currentBatchSize;

  private static Dictionary<uint, uint> boneId_nodeId = new Dictionary<uint, uint>()
  {
    { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 7, 6 }, { 8, 7 }, { 9, 8 }, { 10, 9 },
    { 31, 10 }, { 32, 11 }, { 33, 12 }, { 34, 13 }, { 55, 14 }, { 56, 15 }, { 57, 16 }, { 58, 17 },
    { 60, 18 }, { 61, 19 }, { 62, 20 }, { 63, 21 }
  };

  #endregion Private Fields

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="BoneSkinner" /> class.
  /// </summary>
  public BoneSkinner(Character3D character, int animationCount, ContentManager content, GraphicsDevice device)
  {
    _effect = content.Load<Effect>("BatchableCharacters");

    _device = device;

    _batchSize = animationCount;

    _character = character;
    _bonesCount = character.Bones.Count;

    _offsets = new Vector4[_bonesCount];
    _rotations = new Quaternion[(_bonesCount + 1) * _batchSize];
  }

  #endregion Constructors

  #region Properties

  public Buffer<Quaternion> GetRotationBuffer()
  {
    return _boneRotations;
  }
  private void StoreRotationBuffer(Buffer<Quaternion> value)
  {
    _boneRotations = value;
  }

  public Buffer<Matrix> GetMatrixBuffer()
  {
    return _boneOffsets;
  }
  private void StoreOffsetBuffer(Buffer<Matrix> value)
  {
    _boneOffsets = value;
  }

  public bool HasData()
  {
    return true;
  }

  public uint GetValueAt(int characterBoneId)
  {
    return boneId_nodeId[(uint)characterBoneId];
  }

  #endregion Properties

  #region Public Methods

  public void SetRotationBuffer(Buffer<Quaternion> buffer)
  {
    _effect.Parameters["BoneRotations"].SetResource(buffer);
    if (!_isRotationBufferOverridden)
    {
      GetRotationBuffer()?.Dispose();
      _isRotationBufferOverridden = true;
    }
    StoreRotationBuffer(buffer);
  }

  public void SetTechnique(int batchSize)
  {
    ApplyTechnique(batchSize);
    _currentBatchSize = batchSize;
  }

  private void ApplyTechnique(int batchSize)
  {
    _effect.CurrentTechnique = _effect.Techniques[ResourceStrings4.GetString(-194524456) + batchSize.ToString()];
  }

  public void Dispose()
  {
    _effect.Dispose();
    if (!_isRotationBufferOverridden)
      GetRotationBuffer()?.Dispose();

    GetMatrixBuffer().Dispose();
  }

  public void UploadBoneOffsets()
  {
    for (int i = 0; i < _character.Bones.Count; i++)
      _offsets[i] = new Vector4(_character.Bones[i].Offset, 1);

    _effect.Parameters["Offsets"].SetValue(_offsets);
  }

  public void UpdatePoses(PoseStore[] poses)
  {
    if (_currentBatchSize != poses.Length)
      ApplyTechnique(poses.Length);

    for (int i = 0; i < poses.Length; i++)
      FillPoseRotations(poses[i].KeyPose1, i, poses.Length);

    UploadRotations();
    ApplyPass();

    if (_currentBatchSize != poses.Length)
      ApplyTechnique(_currentBatchSize);
  }

  private void FillPoseRotations(Pose3D pose, int frameIndex, int frameCount)
  {
    for (int i = 0; i < frameCount; i++)
      for (int boneIndex = 0; boneIndex < _bonesCount; boneIndex++)
        _rotations[frameCount * boneIndex + frameIndex] = pose.Rotations[boneIndex];

    Vector3 position = pose.Translation;
    var rootTransform = new Quaternion(position.X, position.Y, position.Z, 1);
    _rotations[frameCount * _bonesCount + frameIndex] = rootTransform;
  }

  private void UploadRotations()
  {
    GetRotationBuffer().SetData(_rotations);
    UploadBoneOffsets();
  }

  public void ApplyPass()
  {
    GraphicsDeviceExtensions.ApplyComputeAndDispatch(_effect, 5);
  }

  #endregion Public Methods
}
