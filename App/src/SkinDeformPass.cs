/// <summary>
/// Evaluates poses of a private copy of the session's character on the GPU with a skinning pass
/// followed by a normalizing pass, one group each, and returns one float per pose. Prepare
/// refreshes the copy's proportions and uploads joint positions from the selected frame. SetPoses
/// or Update then dispatches the two passes. ApplyValues reads the output back through a staging
/// buffer into the caller's array. The deformer holds the pose and bone data and is switched to the
/// technique chosen in Prepare.
/// </summary>
public sealed class SkinDeformPass : ActionTarget {
    private readonly evveTix.CharacterAnimation.Character3D character;
    private readonly int skinGroupCount;
    private readonly SharpDX.Toolkit.Graphics.GraphicsDevice device;
    private readonly SharpDX.Vector3[] positions;
    private readonly SharpDX.Toolkit.Graphics.Buffer<SharpDX.Vector3> positionsBuffer;
    private readonly SharpDX.Toolkit.Graphics.Buffer<float> weightsBuffer;
    private readonly int normalizeGroupCount;
    public readonly PoseBufferUploader deformer;
    private readonly SharpDX.Toolkit.Graphics.Effect skinEffect;
    private readonly SharpDX.Toolkit.Graphics.Buffer<float> skinResultBuffer;
    private readonly SharpDX.Toolkit.Graphics.Effect normalizeEffect;
    public readonly SharpDX.Toolkit.Graphics.Buffer<float> output;
    private readonly SharpDX.Toolkit.Graphics.Buffer<float> stagingBuffer;
    private readonly float[] readback;
    /// <summary>
    /// Works on its own copy of the session's selected character: one joint position and weight
    /// per bone, one value per pose for count poses. The effects are named after their fields (the
    /// source holds no names for them).
    /// </summary>
    public SkinDeformPass(SharpDX.Toolkit.Content.ContentManager content, SessionSnapshot session, int count) : base(content) {
        SetSession(session);
        character = session.GetSelectedCharacter().Clone();
        device = Device;
        positions = new SharpDX.Vector3[character.Bones.Count];
        positionsBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<SharpDX.Vector3>(device, positions.Length);
        weightsBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(device, positions.Length);
        deformer = new PoseBufferUploader();
        skinEffect = GraphicsExtensions.LoadEffect(content, nameof(skinEffect));
        normalizeEffect = GraphicsExtensions.LoadEffect(content, nameof(normalizeEffect));
        // One slot per bone per pose: 20 bones and 4 poses give 80 floats.
        skinResultBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(device, positions.Length * count, true);
        output = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(device, count, true);
        stagingBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(device, count);
        readback = new float[count];
        skinGroupCount = 1;
        normalizeGroupCount = 1;
    }
    public override SharpDX.Toolkit.Graphics.Texture2DBase GetResult() => null;
    [System.Runtime.CompilerServices.SpecialName]
    public override SharpDX.Toolkit.Graphics.Buffer<float> GetOutputBuffer() => output;
    protected override void DisposeManaged() {
        positionsBuffer.Dispose(); weightsBuffer.Dispose(); deformer.Dispose();
        skinEffect.Dispose(); skinResultBuffer.Dispose(); normalizeEffect.Dispose();
        output.Dispose(); stagingBuffer.Dispose(); base.DisposeManaged();
    }
    public override void Attach(SessionSnapshot a) => SetSession(a);
    /// <summary>
    /// The provider must also implement IBuffered&lt;Quaternion&gt;; otherwise the cast throws
    /// InvalidCastException.
    /// </summary>
    public override void SetSource(IFloatBufferProvider a) => deformer.BindPoseBuffer(((IBuffered<SharpDX.Quaternion>)a).GetBuffer());
    public override void Prepare(SessionSnapshot a, int c) {
        // The technique is set even when no frame is selected. In that case nothing else is
        // refreshed, and the previous uploads stay on the GPU.
        SetSession(a); deformer.SetTechnique(c);
        if (GetSession().GetSelectedCharacterFrame() != null) {
            character.CopyProportionsFrom(GetSession().GetSelectedCharacter());
            deformer.UploadBoneData();
            if (GetSession().GetSelectedCharacterFrame().JointPositions != null) {
                // JointPositions must have at least as many entries as the character had bones at
                // construction, because positions was sized then.
                for (var i = 0; i < positions.Length; i++) { positions[i] = GetSession().GetSelectedCharacterFrame().JointPositions[i]; }
                positionsBuffer.SetData(positions, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
            }
        }
    }
    /// <summary>
    /// Reading happens after dispatching, so ApplyValues sees this call's output.
    /// </summary>
    public override void Evaluate(PoseStore[] a, double[] c) {
        SetPoses(a); ApplyValues(c);
    }
    public override void SetPoses(PoseStore[] a) {
        // A lone pose with no KeyPose1 gets a copy of the session's selected pose. This change is
        // written into the caller's array element.
        if (a.Length == 1 && a[0].KeyPose1 == null)
            a[0].KeyPose1 = GetSession().GetSelectedPose().Clone();
        deformer.UploadPoses(a);
        skinEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(skinGroupCount, 1, 1);
        skinEffect.CurrentTechnique.Passes[0].UnApply();
        
        normalizeEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(normalizeGroupCount, 1, 1);
        normalizeEffect.CurrentTechnique.Passes[0].UnApply();
    }
    /// <summary>
    /// Unlike SetPoses, no poses are uploaded here. The deformer effect is applied first, and the
    /// two passes then run on whatever data it has bound.
    /// </summary>
    public override void Update() {
        deformer.ApplyEffect();
        skinEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(skinGroupCount, 1, 1);
        skinEffect.CurrentTechnique.Passes[0].UnApply();
        
        normalizeEffect.CurrentTechnique.Passes[0].Apply();
        device.Dispatch(normalizeGroupCount, 1, 1);
        normalizeEffect.CurrentTechnique.Passes[0].UnApply();
    }
    /// <summary>
    /// Copies a.Length values, widening each to double. An array longer than the pose count given
    /// at construction throws IndexOutOfRangeException.
    /// </summary>
    public override void ApplyValues(double[] a) {
        output.GetData(stagingBuffer, readback);
        for (int i = 0; i < a.Length; i++) {
            a[i] = readback[i];
        }
    }
}
