/*
 * Wraps shader-based render passes, parses one XML choice element, derives search-strategy
 * parameters, and keeps a camera matrix with its decomposed parts. The two render passes bind
 * their inputs to named effect parameters, force an opaque blend state, and hand drawing to the
 * RenderPass base. BoneAnimationEffect builds immutable lookup textures once in its constructor,
 * sets per-frame camera data in Render, and reads its output back with GetScreenRectangles.
 * PairedElementReader fills itself from an XmlReader through two small handler objects and rejects
 * input that holds neither or both of its child objects. StatisticsModel turns a dimension and
 * population size into weights and rates in one Configure call, and CameraMatrix2 caches the
 * rotation and translation blocks of its 3x4 matrix.
 */
using System;

/// <summary>
/// Render pass that feeds three input textures to one effect and returns the target produced by the
/// base class's apply methods.
/// </summary>
public sealed class TextureBlendEffect : RenderPass
    {
    protected SharpDX.Toolkit.Graphics.EffectParameter FirstTexture;
    protected SharpDX.Toolkit.Graphics.EffectParameter SecondTexture;
    protected SharpDX.Toolkit.Graphics.EffectParameter ThirdTexture;
    public TextureBlendEffect(SharpDX.Toolkit.Content.ContentManager content, string effectName, SharpDX.Toolkit.Graphics.PixelFormat format, int width, int height) : base(content, effectName, format, width, height)
        {
        // Parameters are looked up once here, so each render call only rebinds textures instead of
        // searching the effect's parameter table by name.
        FirstTexture = effect.Parameters[ResourceStrings4.GetString(-194523590)];
        SecondTexture = effect.Parameters[ResourceStrings4.GetString(-194523595)];
        ThirdTexture = effect.Parameters[ResourceStrings4.GetString(-194523584)];
        }
    /// <summary>
    /// Binds all three inputs and draws over the whole target through Apply6, with no source or
    /// target rectangle.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase Render(SharpDX.Toolkit.Graphics.Texture2DBase first, SharpDX.Toolkit.Graphics.Texture2DBase second, SharpDX.Toolkit.Graphics.Texture2DBase third)
        {
        FirstTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(first);
        SecondTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(second);
        ThirdTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(third);
        // Opaque blending makes the pass overwrite the target, so no result left over from an
        // earlier pass is mixed into the output.
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
        }
    /// <summary>
    /// Same bindings as Render, but Apply3 receives the first texture with the two rectangles,
    /// which limits the area that is read and written.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase RenderBounded(SharpDX.Toolkit.Graphics.Texture2DBase first, SharpDX.Toolkit.Graphics.Texture2DBase second, SharpDX.Toolkit.Graphics.Texture2DBase third, FloatRectangle sourceRectangle, FloatRectangle targetRectangle)
        {
        FirstTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(first);
        SecondTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(second);
        ThirdTexture.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(third);
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply3(first, sourceRectangle, targetRectangle);
        }
    public SharpDX.Toolkit.Graphics.Texture2DBase RenderRegion(SharpDX.Toolkit.Graphics.Texture2DBase first, SharpDX.Toolkit.Graphics.Texture2DBase second, SharpDX.Toolkit.Graphics.Texture2DBase third, SharpDX.Rectangle sourceRectangle, SharpDX.Rectangle targetRectangle)
        {
        // Converts the integer rectangles to FloatRectangle and delegates, so both overloads share
        // one drawing path.
        return RenderBounded(first, second, third, new FloatRectangle(sourceRectangle), new FloatRectangle(targetRectangle));
        }
    }
/// <summary>
/// Pass over a grid of width × height cells: each output texel stands for one cell under one camera
/// column, and the effect computes screen data for the character's bones from the source texture.
/// </summary>
public sealed class BoneAnimationEffect : RenderPass
    {
    private readonly evveTix.CharacterAnimation.Character3D character;
    private readonly int itemCount;
    private readonly int gridWidth;
    private readonly int gridHeight;
    /// <summary>
    /// Number of texture columns each camera needs so that four channels per cell can cover
    /// itemCount items; see ComputeColumnsPerCamera.
    /// </summary>
    private readonly int columnsPerCamera;
    private readonly int cameraCount;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter sourceTextureParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter viewProjectionsParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter cameraPositionsParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter resolutionParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter unitHeightParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter boundRadiusParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter frameFractionParameter;
    /// <summary>
    /// Buffers reused on every Render call; their length is fixed by the camera count given to the
    /// constructor.
    /// </summary>
    private readonly SharpDX.Matrix[] viewProjections;
    private readonly SharpDX.Vector3[] cameraPositions;
    /// <summary>
    /// Ten bone coordinates in a fixed order (root, child of neck, children of both forearms and
    /// both shins, then forearms and shins themselves); the shader reads them by position, so the
    /// order must not change.
    /// </summary>
    private readonly float[] boneCoords;
    private readonly SharpDX.Toolkit.Graphics.Texture2D indexTexture;
    private readonly SharpDX.Toolkit.Graphics.Texture2D cameraIndexTexture;
    /// <summary>
    /// CPU copy of the render target, refilled by GetScreenRectangles and holding one Vector4 for
    /// each target texel.
    /// </summary>
    private readonly SharpDX.Vector4[] screenData;
    private readonly SharpDX.Rectangle[] screenRectangles;
    /// <summary>
    /// Target width is cameras × columnsPerCamera and target height is width × height, so each row
    /// is one grid cell and each column is one camera/column pair.
    /// </summary>
    public BoneAnimationEffect(int width, int height, SharpDX.Toolkit.Content.ContentManager content, int count, evveTix.CharacterAnimation.Character3D model, int cameras) : base(content, ResourceStrings4.GetString(-194631225), PixelFormats2.Rgba32Float, cameras * ComputeColumnsPerCamera(width, height, count), width * height)
        {
        character = model;
        gridWidth = width;
        gridHeight = height;
        itemCount = count;
        columnsPerCamera = ComputeColumnsPerCamera(width, height, count);
        cameraCount = cameras;
        // The value read here is not stored.
        effect.Parameters[ResourceStrings4.GetString(-194631176)].GetValue<int>();
        viewProjections = new SharpDX.Matrix[cameras];
        cameraPositions = new SharpDX.Vector3[cameras];
        boneCoords = new float[10];
        int boneIndex = 0;
        // Each bone depth is normalized against the character's bone count by BoneCoord before it
        // is stored.
        boneCoords[boneIndex++] = BoneCoord(model.Root.GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.Neck.Children[0].GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.LForearm.Children[0].GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.RForearm.Children[0].GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.LShin.Children[0].GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.RShin.Children[0].GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.LForearm.GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.RForearm.GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.LShin.GetDepth());
        boneCoords[boneIndex++] = BoneCoord(model.RShin.GetDepth());
        effect.Parameters[ResourceStrings4.GetString(-194631671)].SetValue<float>(boneCoords);
        effect.Parameters[ResourceStrings4.GetString(-194551851)].SetValue<int>(cameras);
        effect.Parameters[ResourceStrings4.GetString(-194527157)].SetValue<int>(width);
        effect.Parameters[ResourceStrings4.GetString(-194527143)].SetValue<int>(height);
        effect.Parameters[ResourceStrings4.GetString(-194631653)].SetValue<int>(columnsPerCamera);
        effect.Parameters[ResourceStrings4.GetString(-194631636)].GetValue<int>();
        boundRadiusParameter = effect.Parameters[ResourceStrings4.GetString(-194631632)];
        cameraPositionsParameter = effect.Parameters[ResourceStrings4.GetString(-194631602)];
        sourceTextureParameter = effect.Parameters[ResourceStrings4.GetString(-194631596)];
        resolutionParameter = effect.Parameters[ResourceStrings4.GetString(-194575466)];
        unitHeightParameter = effect.Parameters[ResourceStrings4.GetString(-194631566)];
        viewProjectionsParameter = effect.Parameters[ResourceStrings4.GetString(-194631521)];
        frameFractionParameter = effect.Parameters[ResourceStrings4.GetString(-194631515)];
        // Sized from the real target so that GetData in GetScreenRectangles fills the array
        // exactly.
        screenData = new SharpDX.Vector4[GetTarget().Height*GetTarget().Width];
        screenRectangles = new SharpDX.Rectangle[screenData.Length];
        int cell, camera;
        SharpDX.Vector4[] indexData;
        int column;
        int textureWidth = cameras * columnsPerCamera;
            int index;
        int textureHeight = width*height;
        indexData = new SharpDX.Vector4[textureWidth*textureHeight];
        float[] cameraIndices = new float[textureWidth];
        // Fills the index texture in row-major order: the row is the cell and the column is camera
        // * columnsPerCamera + column.
        for (camera = 0;camera < cameras; camera++)
            {
            for (column = 0;column < columnsPerCamera; column++)
                {
                for (cell = 0;cell < width * height; cell++)
                    {
                    // Row-major offset: a row holds cameras × columnsPerCamera texels. With 2
                    // cameras and 2 columns per camera, cell 3, camera 1, column 0 gives 4*3 + 2 =
                    // 14.
                    index = cameras * columnsPerCamera * cell + camera * columnsPerCamera + column;
                    // Channels X, Y, Z and W hold the items at cell, cell + W·H, cell + 2·W·H and
                    // cell + 3·W·H, so one texel can address up to four items.
                    indexData[index].X = ChannelCoord(0, cell);
                    indexData[index].Y = ChannelCoord(1, cell);
                    indexData[index].Z = ChannelCoord(2, cell);
                    indexData[index].W = ChannelCoord(3, cell);
                    // Written once per cell although the value depends only on camera and column;
                    // the result is one camera number per texture column.
                    cameraIndices[camera*columnsPerCamera+column] = camera;
                    }
                }
            }
        // Immutable textures are filled once from indexData and cameraIndices; later writes to
        // those arrays have no effect on the GPU copies.
        indexTexture = GraphicsExtensions.CreateTextureFromData<SharpDX.Vector4>(device, textureWidth, textureHeight, PixelFormats2.Rgba32Float, indexData, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        effect.Parameters[ResourceStrings4.GetString(-194631475)].SetResource<SharpDX.Toolkit.Graphics.Texture2D>(indexTexture);
        cameraIndexTexture = GraphicsExtensions.CreateTextureFromData<float>(device, textureWidth, 1, PixelFormats2.R32Float, cameraIndices, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        effect.Parameters[ResourceStrings4.GetString(-194631447)].SetResource<SharpDX.Toolkit.Graphics.Texture2D>(cameraIndexTexture);
        }
    /// <summary>
    /// Frees the two lookup textures created by the constructor before the base class releases its
    /// own resources.
    /// </summary>
    public override void Dispose()
        {
        indexTexture.Dispose();
        cameraIndexTexture.Dispose();
        base.Dispose();
        }
    /// <summary>
    /// Maps channel and cell to an item index; any index at or past itemCount gives -1, which marks
    /// an unused slot. With a 4×4 grid and 40 items, channel 2 and cell 10 give 42, so the result
    /// is -1.
    /// </summary>
    private float ChannelCoord(int channel, int cell)
        {
        int index = channel*gridWidth*gridHeight+cell;
        if (index < itemCount)
            {
            return RenderPass.ToTexelCoord(index, itemCount);
            }
        return -1f;
        }
    /// <summary>
    /// Rounds up items divided by four items per cell over the grid. With an 8×8 grid and 300
    /// items, 300 / 256 ≈ 1.17 becomes 2 columns.
    /// </summary>
    private static int ComputeColumnsPerCamera(int width, int height, int count)
        {
        float total = count;
        return (int)Math.Ceiling((double)(total / (width * height * 4)));
        }
    /// <summary>
    /// Radius is 0.8 times the length of the left shin's offset; Render sends it to the effect as
    /// both components of a Vector2.
    /// </summary>
    public static float ComputeBoundRadius(evveTix.CharacterAnimation.Character3D model)
        {
        return model.LShin.Offset.Length() * 0.8f;
        }
    /// <summary>
    /// Bone depth is passed to ToTexelCoord over the full bone count, which puts it on the same
    /// scale as the other lookup coordinates.
    /// </summary>
    private float BoneCoord(int bone)
        {
        return RenderPass.ToTexelCoord(bone, character.Bones.Count);
        }
    /// <summary>
    /// Converts a camera's column to its coordinate across all cameras × columnsPerCamera target
    /// columns, matching the layout built in the constructor.
    /// </summary>
    public float NormalizeTexelIndex(int column, int camera)
        {
        return RenderPass.ToTexelCoord(camera*columnsPerCamera+column, cameraCount*columnsPerCamera);
        }
    /// <summary>
    /// Sets all per-frame inputs and then draws the full target. The list may hold at most as many
    /// cameras as the constructor was given, because it is copied into fixed-size arrays.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase Render(SharpDX.Toolkit.Graphics.Texture2DBase source, System.Collections.Generic.List<evveTix.Optics.Camera> cameras, int frame)
        {
        float radius = ComputeBoundRadius(character);
        boundRadiusParameter.SetValue<SharpDX.Vector2>(new SharpDX.Vector2(radius, radius));
        sourceTextureParameter.SetResource<SharpDX.Toolkit.Graphics.Texture2DBase>(source);
        // The frame is divided by itemCount, so frame 30 of 120 items gives 0.25.
        float frameFraction = frame / (float)itemCount;
        frameFractionParameter.SetValue<float>(frameFraction);
        // Each view-projection is formed as View × Projection; slots beyond cameras.Count keep
        // values from earlier calls.
        for (int n = 0; n < cameras.Count; n++)
        {
            viewProjections[n] = cameras[n].View * cameras[n].Projection;
            cameraPositions[n] = cameras[n].Position;
        }
        viewProjectionsParameter.SetValue(viewProjections);
        cameraPositionsParameter.SetValue<SharpDX.Vector3>(cameraPositions);
        // Resolution and unit height come only from the first camera, so the list must not be
        // empty, and the effect receives one value shared by all cameras.
        resolutionParameter.SetValue<SharpDX.Vector2>(new SharpDX.Vector2(cameras[0].ResolutionWidth, cameras[0].ResolutionHeight));
        unitHeightParameter.SetValue<float>(cameras[0].UnitHeightAtUnitDistance);
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
        }
    /// <summary>
    /// Reads the target back to the CPU and turns each texel into pixel bounds: X and Z scale by
    /// resolution width, Y and W by resolution height. Call it after Render so that the target and
    /// the resolution parameter are current.
    /// </summary>
    public SharpDX.Rectangle[] GetScreenRectangles()
        {
        GetTarget().GetData<SharpDX.Vector4>(screenData, 0, 0, false);
        int a;
        SharpDX.Vector2 resolution = resolutionParameter.GetValue<SharpDX.Vector2>();
            {
            a = 0;
            while (a < screenData.Length)
                {
                int left = (int)(resolution.X * screenData[a].X);
                int top;
                // Y holds the bottom edge and W holds the top edge, so height is bottom minus top.
                // For a height of 1080 with Y = 0.5 and W = 0.25, the rectangle runs from 270 to
                // 540 with height 270.
                int bottom = (int)(resolution.Y * screenData[a].Y);
                int right = (int)(resolution.X * screenData[a].Z);
                top = (int)(resolution.Y * screenData[a].W);
                screenRectangles[a].X = left;
                screenRectangles[a].Y = top;
                screenRectangles[a].Width = right - left;
                screenRectangles[a].Height = bottom - top;
                a++;
                }
            }
        // The same array is returned on every call and is overwritten by the next one, so callers
        // that keep the result must copy it.
        return screenRectangles;
        }
    }
/// <summary>
/// XML-backed value that holds exactly one of two alternatives, a FloatRange or a Calibration2,
/// inside a wrapper element nested in a root element.
/// </summary>
internal sealed class PairedElementReader : XmlSerializable
    {
    private FloatRange firstElement;
    private Calibration2 secondElement;
    public PairedElementReader(System.Xml.XmlReader reader)
        {
        PairedElementReader.RootHandler handler = new PairedElementReader.RootHandler();
        handler.Reader = reader;
        handler.Owner = this;
        // Checks the reader stored in the handler, so a null argument is reported before any XML
        // is read.
        if (handler.Reader == null)
            {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194543643));
            }
        // Reading is split in two: the root element is expected here, and each child wrapper is
        // sent through RootHandler.Read to ReadPair.
        XmlSerializable.ExpectElement(handler.Reader, ResourceStrings4.GetString(-194550304));
        XmlSerializable.ReadElements(handler.Reader, new System.Collections.Generic.Dictionary<string, System.Action>(){{ ResourceStrings4.GetString(-194550410), new System.Action(handler.Read) }});
        // After all children are read, it is an error if neither alternative was found.
        if (GetFirstElement() == null && GetSecondElement() == null)
            {
            XmlSerializable.ThrowXmlError(string.Format(ResourceStrings4.GetString(-194543632), new object[]{ResourceStrings4.GetString(-194544055), ResourceStrings4.GetString(-194544037), ResourceStrings4.GetString(-194550304), ResourceStrings4.GetString(-194550410)}), handler.Reader, null);
            }
        // It is also an error if both were found, which keeps the one-of-two rule.
        if (GetFirstElement() != null && GetSecondElement() != null)
            {
            XmlSerializable.ThrowXmlError(string.Format(ResourceStrings4.GetString(-194544018), new object[]{ResourceStrings4.GetString(-194544055), ResourceStrings4.GetString(-194544037), ResourceStrings4.GetString(-194550304), ResourceStrings4.GetString(-194550410)}), handler.Reader, null);
            }
        }
    public FloatRange GetFirstElement()
        {
        return firstElement;
        }
    public void SetFirstElement(FloatRange value)
        {
        firstElement = value;
        }
    public Calibration2 GetSecondElement()
        {
        return secondElement;
        }
    public void SetSecondElement(Calibration2 value)
        {
        secondElement = value;
        }
    /// <summary>
    /// Reads one wrapper element. It throws if an alternative is already set, which rejects a
    /// second wrapper under the root.
    /// </summary>
    private void ReadPair(System.Xml.XmlReader reader)
        {
        PairedElementReader.ElementHandler handler = new PairedElementReader.ElementHandler();
        handler.Owner = this;
        handler.Reader = reader;
        if (GetFirstElement() != null || GetSecondElement() != null)
            {
            XmlSerializable.ThrowUnexpectedElement(handler.Reader);
            }
        // The handlers set the owner's fields directly, so their results are visible to the
        // constructor's checks after ReadElements returns.
        XmlSerializable.ReadElements(handler.Reader, new System.Collections.Generic.Dictionary<string, System.Action>(){{ ResourceStrings4.GetString(-194544055), new System.Action(handler.ReadFirst) }, { ResourceStrings4.GetString(-194544037), new System.Action(handler.ReadSecond) }});
        }
    /// <summary>
    /// Writes the root element, then the wrapper, then both alternatives in turn; the end elements
    /// close in reverse order.
    /// </summary>
    public override void WriteXml(System.Xml.XmlWriter writer)
        {
        if (writer == null)
            {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194543953));
            }
        writer.WriteStartElement(ResourceStrings4.GetString(-194550304));
        writer.WriteStartElement(ResourceStrings4.GetString(-194550410));
        XmlSerializable.WriteXmlObject(writer, GetFirstElement());
        XmlSerializable.WriteXmlObject(writer, GetSecondElement());
        writer.WriteEndElement();
        writer.WriteEndElement();
        }
    /// <summary>
    /// Hashes XOR together, and a missing alternative counts as 0, so an object with one
    /// alternative set hashes like that alternative alone.
    /// </summary>
    public override int GetHashCode()
        {
        int firstHash = GetFirstElement() == null ? 0 : GetFirstElement().GetHashCode();
        int secondHash = GetSecondElement() == null ? 0 : GetSecondElement().GetHashCode();
        return firstHash ^ secondHash;
        }
    /// <summary>
    /// Compares both alternatives with ==, so the result depends on how FloatRange and Calibration2
    /// define that operator.
    /// </summary>
    public override bool Equals(object obj)
        {
        PairedElementReader other = obj as PairedElementReader;
        if ((object)other == null)
            {
            return false;
            }
        return other.GetFirstElement() == GetFirstElement() && other.GetSecondElement() == GetSecondElement();
        }
    /// <summary>
    /// The casts to object avoid calling this operator recursively; two nulls are equal, and a null
    /// on one side only is unequal.
    /// </summary>
    public static bool operator ==(PairedElementReader left, PairedElementReader right)
        {
        if ((object)left == null)
            {
            return (object)right == null;
            }
        return left.Equals(right);
        }
    public static bool operator !=(PairedElementReader left, PairedElementReader right)
        {
        return !(left == right);
        }
    /// <summary>
    /// Handlers for the two child elements; each throws if its alternative was already read in the
    /// same wrapper.
    /// </summary>
    private sealed class ElementHandler
        {
        public PairedElementReader Owner;
        public System.Xml.XmlReader Reader;
        internal void ReadFirst()
            {
            if (Owner.GetFirstElement() != null)
                {
                XmlSerializable.ThrowUnexpectedElement(Reader);
                }
            Owner.SetFirstElement(new FloatRange(Reader));
            }
        internal void ReadSecond()
            {
            if (Owner.GetSecondElement() != null)
                {
                XmlSerializable.ThrowUnexpectedElement(Reader);
                }
            Owner.SetSecondElement(new Calibration2(Reader));
            }
        }
    /// <summary>
    /// Lets the constructor pass ReadPair to ReadElements as an Action that takes no arguments.
    /// </summary>
    private sealed class RootHandler
        {
        public PairedElementReader Owner;
        public System.Xml.XmlReader Reader;
        internal void Read()
            {
            Owner.ReadPair(Reader);
            }
        }
    /// <summary>
    /// Creates an empty value with neither alternative set; the one-of-two rule is checked only
    /// when reading XML.
    /// </summary>
    public PairedElementReader()
        {
        }
    }
public sealed partial class StatisticsModel
    {
    /// <summary>
    /// Holds parameters computed from a dimension and population size: a particle count, half as
    /// many weighted components, their effective size, and the rates derived from them.
    /// </summary>
    private int particleCount;
    private int componentCount;
    private double kappa;
    private double effectiveSize;
    private double[] weights;
    private double alpha;
    private double beta;
    private double gamma;
    private double delta;
    private double epsilon;
    private double separableDelta;
    private StatisticsModel.WeightScheme weightScheme;
    /// <summary>
    /// How the ranked particles are weighted; the field is never set, so the logarithmic default
    /// is used.
    /// </summary>
    public enum WeightScheme
        {
        Logarithmic,
        Equal,
        Linear
        }
    public int GetParticleCount()
        {
        return particleCount;
        }
    private void SetParticleCount(int value)
        {
        particleCount = value;
        }
    public int GetComponentCount()
        {
        return componentCount;
        }
    private void SetComponentCount(int value)
        {
        componentCount = value;
        }
    public double GetKappa()
        {
        return kappa;
        }
    private void SetKappa(double value)
        {
        kappa = value;
        }
    public double GetEffectiveSize()
        {
        return effectiveSize;
        }
    private void SetEffectiveSize(double value)
        {
        effectiveSize = value;
        }
    public double[] GetWeights()
        {
        return weights;
        }
    private void SetWeights(double[] value)
        {
        weights = value;
        }
    public double GetAlpha()
        {
        return alpha;
        }
    private void SetAlpha(double value)
        {
        alpha = value;
        }
    public double GetBeta()
        {
        return beta;
        }
    private void SetBeta(double value)
        {
        beta = value;
        }
    public double GetGamma()
        {
        return gamma;
        }
    private void SetGamma(double value)
        {
        gamma = value;
        }
    public double GetDelta()
        {
        return delta;
        }
    private void SetDelta(double value)
        {
        delta = value;
        }
    public double GetEpsilon()
        {
        return epsilon;
        }
    public void SetEpsilon(double value)
        {
        epsilon = value;
        }
    private double GetSeparableDelta()
        {
        return separableDelta;
        }
    private void SetSeparableDelta(double value)
        {
        separableDelta = value;
        }
    /// <summary>
    /// Every setter runs in dependency order: the weights must exist before the effective size is
    /// read, and beta must be set before alpha uses it. Example with dimension 10 and no population
    /// size: 10 particles, 5 components, effective size about 3.4.
    /// </summary>
    public void Configure(int dimension, int populationSize)
        {
        // Epsilon is the series approximation of the expected length of a standard normal vector
        // in this dimension; for 10 it is about 3.08.
        SetEpsilon(Math.Sqrt(dimension) *(1d-1d/(4d*dimension)+1d/(21d*dimension*dimension)));
        // A positive population size is used as given; otherwise 4 + 3·ln(dimension) is truncated,
        // so dimension 10 gives 10.
        SetParticleCount(populationSize > 0 ? populationSize : (int) (4d + 3d*Math.Log(dimension)));
        // Half the particles rounded down; a population of 1 gives 0 components.
        SetComponentCount((int) Math.Floor(GetParticleCount()/2d));
        InitializeWeights(GetComponentCount(), weightScheme);
        // With effective size 3.41 and dimension 10, beta = 5.41 / 16.41 ≈ 0.33.
        SetBeta((GetEffectiveSize()+2d)/(dimension+GetEffectiveSize()+3d));
        // The square-root term adds to alpha only when the effective size is above dimension + 2;
        // for the example it is negative, so alpha = 1 + beta ≈ 1.33.
        SetAlpha(1d + 2*Math.Max(0d, Math.Sqrt((GetEffectiveSize()-1d)/(dimension+1d))-1d) + GetBeta());
        SetGamma(4d/(dimension+4d));
        SetKappa(GetEffectiveSize());
        // Kappa equals the effective size. For the example, the first term is about 0.0045 and the
        // second about 0.707 × 0.0395 ≈ 0.028, which gives delta ≈ 0.032.
        SetDelta(2d / (dimension+1.41) / (dimension+1.41) / GetKappa() + (1d-1d/GetKappa())*Math.Min(1d, (2d*GetEffectiveSize()-1d)/(GetEffectiveSize()+(dimension+2)*(dimension+2))));
        // Scales delta by (dimension + 1.5) / 3 and caps it at 1; for the example, 0.032 × 11.5 /
        // 3 ≈ 0.124.
        SetSeparableDelta(Math.Min(1d, GetDelta()*(dimension+1.5)/3d));
        FinishConfiguration();
        }
    private void FinishConfiguration()
        {
        }
    /// <summary>
    /// Builds raw weights for ranks 0 to count − 1 under the chosen scheme; ApplyWeights then
    /// normalizes them.
    /// </summary>
    private void InitializeWeights(int count, StatisticsModel.WeightScheme scheme)
        {
        double[] values = new double[count];
        if (scheme == StatisticsModel.WeightScheme.Equal)
            {
            for (int h = 0; h < count; h++)
                {
                values[h] = 1d;
                }
            }
        else if (scheme == StatisticsModel.WeightScheme.Linear)
            {
            for (int m = 0; m < count; m++)
                {
                // Linear weights fall from count down to 1, so count 3 gives 3, 2, 1 before
                // normalizing.
                values[m] = count - m;
                }
            }
        else
            {
            for (int n = 0; n < count; n++)
                {
                // Logarithmic weights fall as ln(count + 1) − ln(rank + 1). For 5 components this
                // gives about 1.79, 1.10, 0.69, 0.41 and 0.18, and every weight stays positive.
                values[n] = Math.Log(count + 1) - Math.Log(n + 1);
                }
            }
        ApplyWeights(values);
        }
    /// <summary>
    /// Normalizes the weights to sum 1, stores them, and derives the effective size from them.
    /// </summary>
    private void ApplyWeights(double[] values)
        {
        int c, e, h;
        double sum;
        double total = 0d;
            {
            e = 0;
            while (e < values.Length)
                {
                total += values[e];
                e++;
                }
            }
        for (h = 0; h < values.Length; h++)
            {
            values[h] /= total;
            }
        SetWeights(values);
        sum = 0d;
        double sumOfSquares = 0d;
        // Loops over GetComponentCount, which equals values.Length when called from Configure.
        for (c = 0; c < GetComponentCount(); c++)
            {
            sum += values[c];
            sumOfSquares += values[c]*values[c];
            }
        // Because the weights sum to 1, this is 1 / Σw². The logarithmic 5-component weights give
        // about 1 / 0.293 ≈ 3.41; with zero components both sums are 0, and the result is NaN.
        SetEffectiveSize(sum*sum/sumOfSquares);
        }
    /// <summary>
    /// Selects between the two delta values computed in Configure.
    /// </summary>
    public double GetSelectedValue(bool separable)
        {
        if (separable)
            {
            return GetSeparableDelta();
            }
        return GetDelta();
        }
    }
/// <summary>
/// 3x4 camera matrix that also caches its left 3x3 block as a rotation and its fourth column as a
/// translation; constructors refresh the cache after setting the matrix.
/// </summary>
public sealed class CameraMatrix2 : TransformMatrix
{
    private CameraMatrix intrinsics;
    private Transform3 rotation;
    private Vector32 translation;
    /// <summary>
    /// Starts from the identity with the given intrinsics; the cached parts come from that
    /// identity.
    /// </summary>
    public CameraMatrix2(CameraMatrix cameraMatrix) : base(TransformMatrix.Identity())
        {
        SetIntrinsics(cameraMatrix);
        UpdateDecomposition();
        }
    public CameraMatrix2(TransformMatrix matrix) : base(matrix)
        {
        UpdateDecomposition();
        }
    public CameraMatrix2(CameraMatrix cameraMatrix, Matrix3 matrix) : base(matrix)
        {
        SetIntrinsics(cameraMatrix);
        UpdateDecomposition();
        }
    /// <summary>
    /// Here the cache is filled with copies of the given parts, and the elements are then written
    /// from the same parts.
    /// </summary>
    public CameraMatrix2(CameraMatrix cameraMatrix, Transform3 rotationPart, Vector32 translationPart) : base(rotationPart, translationPart)
        {
        SetIntrinsics(cameraMatrix);
        SetRotation(new Transform3(rotationPart));
        SetTranslation(new Vector32(translationPart));
        // Copies the three rows: three rotation entries and the translation entry per row, so the
        // matrix and its cache agree without UpdateDecomposition.
        for (int h = 0; h < 3; h++)
            {
            this[h, 0] = rotationPart[h, 0];
            this[h, 1] = rotationPart[h, 1];
            this[h, 2] = rotationPart[h, 2];
            this[h, 3] = translationPart[h];
            }
        }
    public CameraMatrix2(double[,] values) : base(values)
        {
        UpdateDecomposition();
        }
    /// <summary>
    /// The chained constructor sets the intrinsics, and the identity is then replaced by intrinsics
    /// × view.
    /// </summary>
    public CameraMatrix2(evveTix.Optics.Camera camera) : this(new CameraMatrix(camera))
        {
        // SharpDX matrices use the row-vector convention, so the view is transposed before it is
        // turned into the column-vector form used here.
        TransformMatrix view = MatrixConverter.ToMatrix4x3(SharpDX.Matrix.Transpose(camera.View));
        this.CopyFromMatrix(this.GetIntrinsics()*view);
        for (int e = 0; e < 3; e++)
            {
            // Rows whose projection diagonal entry is negative are negated in all four columns, so
            // the composed matrix follows the projection's axis signs.
            if (Math.Sign(camera.Projection[e, e]) < 0)
                {
                for (int m = 0; m < 4; m++)
                    {
                    this[e, m] = -this[e, m];
                    }
                }
            }
        // Needed because the elements were changed after construction, which left the cached parts
        // stale.
        this.UpdateDecomposition();
        }
    public CameraMatrix GetIntrinsics()
        {
        return intrinsics;
        }
    private void SetIntrinsics(CameraMatrix value)
        {
        intrinsics = value;
        }
    public Transform3 GetRotation()
        {
        return rotation;
        }
    private void SetRotation(Transform3 value)
        {
        rotation = value;
        }
    public Vector32 GetTranslation()
        {
        return translation;
        }
    private void SetTranslation(Vector32 value)
        {
        translation = value;
        }
    /// <summary>
    /// Computes −Mᵀt from the left 3x3 block and the fourth column; this is the camera centre when
    /// that block is a pure rotation.
    /// </summary>
    public Vector32 ComputeCameraCenter()
        {
        Vector32 center = new Vector32();
        for (int c = 0; c < 3; c++)
            {
            for (int e = 0; e < 3; e++)
                {
                center[c] -= this[e, c]*this[e, 3];
                }
            }
        return center;
        }
    /// <summary>
    /// Replaces the cached rotation and translation with fresh objects copied from the current
    /// elements, so earlier references returned by the getters no longer follow the matrix.
    /// </summary>
    private void UpdateDecomposition()
        {
        SetRotation(new Transform3());
        SetTranslation(new Vector32());
        for (int a = 0; a < 3; a++)
            {
            for (int c = 0; c < 3; c++)
                {
                GetRotation()[a, c] = this[a, c];
                }
            GetTranslation()[a] = this[a, 3];
            }
        }
    }
