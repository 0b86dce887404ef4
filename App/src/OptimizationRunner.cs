/*
 * Runs a pose optimization for one character in a motion-capture scene and shows its progress in
 * the viewport. OptimizationRunner creates an EvaluationContext that pairs a PoseOptimizerBase
 * subclass with the DifferentialMutator. It then advances the search generation by generation,
 * either blocking on the caller's thread or in frame-sized slices queued on a WPF dispatcher. On a
 * throttle it copies the best result so far into the scene, and at the end it applies the final
 * result and raises the completion event. The file also holds a three-component vector with a
 * cross-product matrix, a set of fixed solver limits, and a GPU pass that deforms skinned vertices
 * from data stored in textures.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using RenderTargetView = SharpDX.Direct3D11.RenderTargetView;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;
using Vector4 = SharpDX.Vector4;

/// <summary>
/// A three-element vector stored in a ValueStack of size 3, with index 0, 1 and 2 read and written
/// as x, y and z.
/// </summary>
public sealed class Vector32 : ValueStack
{
   public Vector32(double x, double y, double z)
      : base(3)
   {
      this[0] = x;
      this[1] = y;
      this[2] = z;
   }

   public double GetX()
   {
      return this[0];
   }

   public void SetX(double value)
   {
      this[0] = value;
   }

   public double GetY()
   {
      return this[1];
   }

   public void SetY(double value)
   {
      this[1] = value;
   }

   public double GetZ()
   {
      return this[2];
   }

   public void SetZ(double value)
   {
      this[2] = value;
   }

   public Transform3 ToSkewMatrix()
   {
      return ToSkewMatrix(this);
   }

   /// <summary>
   /// Builds the cross-product matrix of the first three entries of vector. With a zero diagonal,
   /// multiplying it by w gives vector × w. For (1,2,3) the rows are (0,-3,2), (3,0,-1) and
   /// (-2,1,0). The diagonal is not written, so it keeps whatever value a new Transform3 holds.
   /// </summary>
   public static Transform3 ToSkewMatrix(ColumnVector vector)
   {
      var matrix = new Transform3();
      matrix[0, 1] = -vector[2];
      matrix[0, 2] = vector[1];
      matrix[1, 2] = -vector[0];
      matrix[1, 0] = vector[2];
      matrix[2, 0] = -vector[1];
      matrix[2, 1] = vector[0];
      return matrix;
   }

   public Vector32() : this(0.0, 0.0, 0.0)
   {
   }

   /// <summary>
   /// Copies only entries 0 to 2, so the source needs at least three entries.
   /// </summary>
   public Vector32(ColumnVector vector) : this(vector[0], vector[1], vector[2])
   {
   }
}

/// <summary>
/// Turns extra joints off and assigns fixed limits for the solver before the viewport options are
/// applied.
/// </summary>
public sealed class SolverSettingsDefaults : CharacterSetupState
{
   public SolverSettingsDefaults(ContentManager content)
      : base(content)
   {
      extraJointsEnabled = false;
   }

   protected override void ApplyOptions(CharacterViewport viewport)
   {
      LimbLength = 0.001f;
      LimitDegrees = 0.25f;
      RootLimitYZ = 0.25f;
      RootLimitX = 0.25f;
      FootLimit = 0.25f;
      // The limits are set before the base call, so the base implementation already runs with
      // these values.
      base.ApplyOptions(viewport);
   }
}

/// <summary>
/// Skins a character on the GPU. Rest-pose vertex attributes sit in one-row immutable textures, and
/// per-bone skin matrices and morph values are rewritten into dynamic textures before each draw.
/// </summary>
public sealed class SkinDeformationRenderer : RenderPass
{
   private readonly BodyShapeApplier shapeApplier;
   private readonly Character3D character;
   private readonly SkinnedCharacter skinnedCharacter;
   private readonly Texture2D positionTexture;
   private readonly Texture2D normalTexture;
   private readonly Texture2D binormalTexture;
   private readonly Texture2D tangentTexture;
   private readonly EffectParameter morphParameter;
   private readonly Texture2D morphTexture;
   private readonly Vector4[] morphValues;
   private readonly Vector4[] boneMatrixRows;
   private readonly EffectParameter boneMatrixParameter;
   private readonly Texture2D boneMatrixTexture;
   private readonly EffectParameter poseTransformParameter;
   private readonly RenderTarget2D outputTarget;

   /// <summary>
   /// The pass target is vertex-count texels wide and one high, which gives one output texel per
   /// vertex.
   /// </summary>
   public SkinDeformationRenderer(ContentManager content, SkinnedCharacter skinned)
      : base(content, ResourceStrings4.GetString(-194602998), PixelFormats2.Rgba32Float, skinned.GetVertexCount(), 1)
   {
      character = skinned.GetCharacter();
      skinnedCharacter = skinned;
      shapeApplier = new BodyShapeApplier(skinned);
      VertexData[] vertices = skinned.BuildRenderVertices();
      var positions = new Vector4[vertices.Length];
      var normals = new Vector4[vertices.Length];
      var binormals = new Vector4[vertices.Length];
      var tangents = new Vector4[vertices.Length];
      int i;
      // Positions get w = 1 and normals w = 0, the usual homogeneous convention that lets a 4×4
      // transform move points but only rotate directions.
      for (i = 0; i < vertices.Length; i++)
      {
         positions[i] = new Vector4(vertices[i].Position, 1f);
         normals[i] = new Vector4(vertices[i].Normal, 0f);
         binormals[i] = (Vector4)vertices[i].Binormal;
         tangents[i] = (Vector4)vertices[i].Tangent;
      }

      // These four textures are filled once here and never rewritten, so they can be immutable.
      positionTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, positions, TextureFlags.ShaderResource, ResourceUsage.Immutable);
      normalTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, normals, TextureFlags.ShaderResource, ResourceUsage.Immutable);
      binormalTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, binormals, TextureFlags.ShaderResource, ResourceUsage.Immutable);
      tangentTexture = GraphicsExtensions.CreateTextureFromData(device, vertices.Length, 1, PixelFormats2.Rgba32Float, tangents, TextureFlags.ShaderResource, ResourceUsage.Immutable);
      // The output target copies the pass target's size so both can be bound together as render
      // targets in DrawCharacter.
      outputTarget = GraphicsExtensions.CreateRenderTarget(device, GetTarget().Width, GetTarget().Height, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
      effect.Parameters[ResourceStrings4.GetString(-194602981)].SetResource(positionTexture);
      effect.Parameters[ResourceStrings4.GetString(-194602974)].SetResource(normalTexture);
      effect.Parameters[ResourceStrings4.GetString(-194611446)].SetResource(binormalTexture);
      effect.Parameters[ResourceStrings4.GetString(-194602953)].SetResource(tangentTexture);
      // Point-clamp sampling returns each texel's exact value, with no blending between
      // neighbouring vertices or bones.
      SetSamplers(effect, device.SamplerStates.PointClamp);
      morphParameter = effect.Parameters[ResourceStrings4.GetString(-194602916)];
      // The morph texture holds one texel per bone. The bone-matrix texture is four texels wide
      // with one row per bone. Both are dynamic because UpdateBoneData rewrites them on every
      // draw.
      morphTexture = GraphicsExtensions.CreateTextureArray(device, character.Bones.Count, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);
      boneMatrixParameter = effect.Parameters[ResourceStrings4.GetString(-194602886)];
      boneMatrixTexture = GraphicsExtensions.CreateTextureArray(device, 4, character.Bones.Count, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);
      morphValues = new Vector4[character.Bones.Count];
      for (i = 0; i < character.Bones.Count; i++)
      {
         morphValues[i] = Vector4.Zero;
      }

      // Each bone takes four consecutive rows: bone i uses indices 4i to 4i+3, so bone 2 fills 8
      // to 11.
      boneMatrixRows = new Vector4[character.Bones.Count * 4];
      poseTransformParameter = effect.Parameters[ResourceStrings4.GetString(-194601229)];
      // The first upload means the textures already hold the current skin matrices before any
      // draw.
      UpdateBoneData();
   }

   public RenderTarget2D GetOutputTarget()
   {
      return outputTarget;
   }

   public override void Dispose()
   {
      positionTexture.Dispose();
      normalTexture.Dispose();
      binormalTexture.Dispose();
      tangentTexture.Dispose();
      outputTarget.Dispose();
      morphTexture.Dispose();
      boneMatrixTexture.Dispose();
      base.Dispose();
   }

   /// <summary>
   /// Sends the pose transform as an effect value, then packs every bone's skin matrix and morph
   /// into the CPU arrays and uploads both arrays in one call per texture.
   /// </summary>
   private void UpdateBoneData()
   {
      poseTransformParameter.SetValue(shapeApplier.GetPoseTransform());
      for (var i = 0; i < character.Bones.Count; i++)
      {
         WriteMatrixRows(shapeApplier.SkinMatrices[i], boneMatrixRows, i * 4);
         // The three morph components are padded with w = 0 to fill a float4 texel.
         morphValues[i] = new Vector4(character.Bones[i].Morph, 0f);
      }

      boneMatrixTexture.SetData(boneMatrixRows);
      morphTexture.SetData(morphValues);
   }

   /// <summary>
   /// With a null appearance, the body shape already held by the applier is kept and only the bone
   /// data is refreshed.
   /// </summary>
   public void DrawCharacter(ActorAppearance appearance)
   {
      if (appearance != null)
      {
         shapeApplier.Apply(appearance);
      }

      UpdateBoneData();
      boneMatrixParameter.SetResource(boneMatrixTexture);
      morphParameter.SetResource(morphTexture);
      device.SetBlendState(device.BlendStates.Opaque);
      // The pass target and the output target are bound together, so a single pass writes both.
      BindTargets(new RenderTargetView[] { GetTarget(), GetOutputTarget() });
      Apply6();
      OnAfterRender();
   }
}

/// <summary>
/// Differential-evolution mutation with binomial crossover. A selected component becomes target +
/// scale × (donor0 − donor1). For example, with target 1.0, donors 0.5 and 0.2 and scale 0.8, it
/// becomes 1.24. Components that are not selected keep whatever trial already held.
/// </summary>
public sealed class DifferentialMutator : SolverBase
{
   public override void Integrate(double scale, double crossoverRate, int dimension, double[] trial, double[] target, double[][] donors)
   {
      SeekFrame(dimension);
      while (sampleIndex++ < dimension)
      {
         // The sampleIndex == dimension case forces a write on the loop's final pass, so at least
         // one component changes even when every random draw misses the crossover rate.
         if (lookup.NextFraction() < crossoverRate || sampleIndex == dimension)
         {
            trial[frameStart] = target[frameStart] + scale * (donors[0][frameStart] - donors[1][frameStart]);
         }

         // The index wraps around, so a start of 2 with dimension 3 visits 2, 0 and then 1.
         frameStart = (frameStart + 1) % dimension;
      }
   }
}

/// <summary>
/// Base for optimizers whose parameter vector describes a pose. The runner must assign setup and
/// then call Initialize before Evaluate is used.
/// </summary>
public abstract class PoseOptimizerBase : ParameterizedModel
{
   public SessionSnapshot setup;
   protected PoseStore[] samples;
   protected double[] costValues;
   protected ParallelPoseApplier sampleAssigner;
   protected IPlaybackController costFunction;
   protected int currentIteration;
   protected CharacterViewport scene;
   protected TrackingOptions options;
   private PoseStore result = new PoseStore();

   protected PoseOptimizerBase()
   {
   }

   /// <summary>
   /// Fills and returns one shared PoseStore, so each call overwrites the previous result. Callers
   /// that keep it take a DeepClone.
   /// </summary>
   public PoseStore GetResult()
   {
      result.KeyPose1 = setup.GetSelectedPose().Clone();
      FillSample(GetParameters(), result);
      return result;
   }

   public override bool IsTrained()
   {
      return currentIteration >= GetMaxIterations();
   }

   /// <summary>
   /// Scores every candidate row. The samples are reset, the rows are written into them in
   /// parallel, the cost function adds per-frame costs into the cleared array, and EvaluateCost
   /// then adds a parameter-only term. Population needs at least samples.Length rows. The same
   /// array is returned on every call.
   /// </summary>
   public override double[] Evaluate(EvaluationContext context, double[][] population)
   {
      for (var i = 0; i < samples.Length; i++)
      {
         samples[i].Appearance = null;
         samples[i].KeyPose1.Clear();
      }

      sampleAssigner.ApplyToAll(population, samples);
      Array.Clear(costValues, 0, costValues.Length);
      costFunction.LoadFrames(samples, costValues);
      for (var j = 0; j < samples.Length; j++)
      {
         var cost = EvaluateCost(population[j]);
         costValues[j] += cost;
      }

      // The generation count drives IsTrained, so training ends once it reaches GetMaxIterations.
      currentIteration = context.GetGenerationCount();
      return costValues;
   }

   /// <summary>
   /// Order matters here. The initial pose and the absolute bone matrices are set before
   /// ApplyOptions, and the snapshot is loaded into the cost function before the buffers are sized.
   /// </summary>
   public void Initialize(CharacterViewport viewport)
   {
      scene = viewport;
      options = setup.GetTrackingOptions();
      viewport.CharacterArrayVisualizer[setup.SelectedCharacterIndex].Skin.SetFlagOne(false);
      viewport.CostFunctionOptions.SetActive(true);
      costFunction = viewport.CostFunction;
      SetInitialPose(setup.GetSelectedPose());
      setup.GetSelectedCharacterFrame().BoneMatrices = setup.GetSelectedCharacter().ToAbsolutePose(setup.GetSelectedPose());
      ApplyOptions(viewport);
      costFunction.LoadSnapshot(setup);
      // Joint limits are assigned only when the cost function also implements IBoneAssigner;
      // otherwise they are silently skipped.
      if (options.LimitJoints)
      {
         var boneAssigner = costFunction as IBoneAssigner;
         if (boneAssigner != null)
         {
            boneAssigner.Assign(viewport.Character3DVisualizer.GaussianModel,
               viewport.CharacterArrayVisualizer.GenerationSize);
         }
      }

      // Parameters start as a zero vector of GetFeatureCount length. Each of the GetOutputCount
      // samples begins from a copy of the selected pose.
      SetParameters(new double[GetFeatureCount()]);
      samples = new PoseStore[GetOutputCount()];
      costValues = new double[samples.Length];
      for (var i = 0; i < samples.Length; i++)
      {
         samples[i] = new PoseStore();
         samples[i].KeyPose1 = setup.GetSelectedPose().Clone();
      }

      sampleAssigner = new ParallelPoseApplier(this);
      costFunction.SetFrame(GetOutputCount());
   }

   /// <summary>
   /// By default the pose is returned unchanged.
   /// </summary>
   public virtual Pose3D AdjustPose(Pose3D pose)
   {
      Pose3D adjusted = pose;
      return adjusted;
   }

   public virtual void SetInitialPose(Pose3D pose)
   {
   }

   public virtual void OnPoseApplied(Pose3D pose)
   {
   }

   public virtual void OnPoseApplied(ActorAppearance appearance)
   {
   }

   public abstract int GetMaxIterations();

   protected abstract void ApplyOptions(CharacterViewport viewport);

   public abstract void FillSample(double[] parameters,
      PoseStore target);

   protected abstract double EvaluateCost(double[] parameters);
}

/// <summary>
/// Drives one optimization run and exposes its timing, evaluation rate and best result. Start must
/// be called once, after handlers are added with AddCompleted.
/// </summary>
public sealed class OptimizationRunner
{
   private readonly CharacterViewport viewport;
   private readonly PoseOptimizerBase optimizer;
   private readonly System.Windows.Threading.Dispatcher dispatcher;
   private EvaluationContext context;
   private bool cancelled;
   private EventHandler completed;
   private int iterationCount;
   private TimeSpan elapsedTime;
   private double score;
   private PoseStore result;
   private readonly TimeSpan frameBudget;
   private readonly TimeSpan previewInterval = TimeSpan.FromSeconds(0.1);
   private readonly System.Diagnostics.Stopwatch totalWatch;
   private readonly System.Diagnostics.Stopwatch sliceWatch;
   private readonly System.Diagnostics.Stopwatch previewWatch;
   private int iteration;
   private readonly Action continueAction;

   /// <summary>
   /// After building the snapshot, this records the selected character's current pose as the key
   /// pose of that character's frame.
   /// </summary>
   public OptimizationRunner(MotionCaptureSession session, int characterIndex, PoseOptimizerBase poseOptimizer,
      System.Windows.Threading.Dispatcher uiDispatcher)
      : this(session.Scene, new SessionSnapshot(session, characterIndex), poseOptimizer, uiDispatcher)
   {
      optimizer.setup.GetCharacterFrames()[characterIndex].KeyPose1 = optimizer.setup.GetSelectedCharacter().CurrentPose.Clone();
   }

   private OptimizationRunner(CharacterViewport sceneViewport, SessionSnapshot snapshot, PoseOptimizerBase poseOptimizer, System.Windows.Threading.Dispatcher uiDispatcher)
   {
      viewport = sceneViewport;
      optimizer = poseOptimizer;
      dispatcher = uiDispatcher;
      optimizer.setup = snapshot;
      totalWatch = new System.Diagnostics.Stopwatch();
      sliceWatch = new System.Diagnostics.Stopwatch();
      previewWatch = new System.Diagnostics.Stopwatch();
      // A budget of 1/30 s (about 33 ms) per slice keeps the UI near 30 frames per second while
      // the search runs.
      frameBudget = TimeSpan.FromSeconds(1 / 30.0);
      // The delegate is stored once, so queuing each slice does not create a new delegate.
      continueAction = RunSlice;
   }

   public bool IsCancelled()
   {
      return cancelled;
   }

   protected void SetFinished(bool value)
   {
      cancelled = value;
   }

   /// <summary>
   /// Lock-free add. If another thread replaced completed between the read and the exchange, the
   /// loop retries with the newer value.
   /// </summary>
   public void AddCompleted(EventHandler handler)
   {
      EventHandler eventHandler = completed;
      EventHandler eventHandler2;
      do
      {
         eventHandler2 = eventHandler;
         EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
         eventHandler = System.Threading.Interlocked.CompareExchange(ref completed, value, eventHandler2);
      } while (eventHandler != eventHandler2);
   }

   public void RemoveCompleted(EventHandler handler)
   {
      EventHandler eventHandler = completed;
      EventHandler eventHandler2;
      do
      {
         eventHandler2 = eventHandler;
         EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
         eventHandler = System.Threading.Interlocked.CompareExchange(ref completed, value, eventHandler2);
      } while (eventHandler != eventHandler2);
   }

   public int GetIterationCount()
   {
      return iterationCount;
   }

   protected void SetIterationCount(int value)
   {
      iterationCount = value;
   }

   public TimeSpan GetElapsedTime()
   {
      return elapsedTime;
   }

   protected void SetElapsedTime(TimeSpan value)
   {
      elapsedTime = value;
   }

   public double GetScore()
   {
      return score;
   }

   protected void SetScore(double value)
   {
      score = value;
   }

   /// <summary>
   /// This returns the optimizer's best loss, not a rate.
   /// </summary>
   public double GetSpeed()
   {
      return optimizer.BestLoss;
   }

   public PoseStore GetResult()
   {
      return result;
   }

   protected void SetResult(PoseStore value)
   {
      result = value;
   }

   /// <summary>
   /// The loops notice the flag only after their current generation finishes. The redraw happens at
   /// once.
   /// </summary>
   public void Cancel()
   {
      SetFinished(true);
      viewport.DrawAndPresent();
   }

   /// <summary>
   /// Initialize runs before the context is built, so the samples and the population size both come
   /// from GetOutputCount and Evaluate's rows match them. Without a dispatcher, the whole run
   /// blocks the caller. With one, the first slice runs here and the rest are queued.
   /// </summary>
   public void Start()
   {
      totalWatch.Start();
      previewWatch.Start();
      optimizer.Initialize(viewport);
      context = new EvaluationContext(optimizer, new DifferentialMutator())
      {
         InitRange = 1,
         PopulationSize = optimizer.GetOutputCount(),
         MutationScale = 0.8,
         CrossoverRate = 0.9
      };
      iteration = 0;
      if (dispatcher == null)
      {
         RunBlocking();
      }
      else
      {
         RunSlice();
      }
   }

   /// <summary>
   /// Runs generations until the slice budget is spent or the run ends, with at least one
   /// generation per slice. For example, 10 ms generations give four per slice, since 40 ms is the
   /// first total over 33 ms.
   /// </summary>
   private void RunSlice()
   {
      sliceWatch.Start();
      var timeSpan = TimeSpan.Zero;
      do
      {
         context.ContinueRunning();
         iteration++;
         MaybeUpdatePreview();
         timeSpan = sliceWatch.Elapsed;
         if (timeSpan >= frameBudget)
         {
            break;
         }
      } while (!optimizer.IsTrained() && !IsCancelled() && iteration < optimizer.GetMaxIterations());

      // The watch is reset so the next slice is timed from zero.
      sliceWatch.Reset();
      // A budget break leaves the loop without telling whether the run is over, so the end
      // conditions are checked again. The next slice is queued at SystemIdle so input and
      // rendering run first.
      if (optimizer.IsTrained() || IsCancelled() || iteration >= optimizer.GetMaxIterations())
      {
         Finish();
         return;
      }

      dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, continueAction);
   }

   private void RunBlocking()
   {
      do
      {
         context.ContinueRunning();
         iteration++;
         MaybeUpdatePreview();
         if (optimizer.IsTrained())
         {
            break;
         }
      } while (!IsCancelled() && iteration < optimizer.GetMaxIterations());

      Finish();
   }

   /// <summary>
   /// No previews run in the last ten iterations, because Finish applies and draws the final result
   /// anyway. With 200 maximum iterations, previews cover iterations 1 to 189, and with 11 or fewer
   /// there are none.
   /// </summary>
   private void MaybeUpdatePreview()
   {
      if (iteration > 0 && iteration < optimizer.GetMaxIterations() - 10)
      {
         UpdatePreview();
      }
   }

   /// <summary>
   /// Throttled to at most one scene update and redraw every 0.1 s, however fast the generations
   /// run.
   /// </summary>
   private void UpdatePreview()
   {
      if (previewWatch.Elapsed > previewInterval)
      {
         if (optimizer.GetParameters() != null)
         {
            SetResult(optimizer.GetResult().DeepClone());
            ApplyResultToScene();
         }

         viewport.DrawAndPresent();
         previewWatch.Restart();
      }
   }

   /// <summary>
   /// The camera loop reads one result camera for each viewport camera, so the result needs at
   /// least that many entries.
   /// </summary>
   private void ApplyResultToScene()
   {
      if (GetResult().Appearance != null)
      {
         viewport.CharacterArrayVisualizer[optimizer.setup.SelectedCharacterIndex].Skin.SetActiveAppearance(GetResult().Appearance);
      }

      if (GetResult().KeyPose1 != null)
      {
         viewport.GetCharacter3D(optimizer.setup.SelectedCharacterIndex).CurrentPose = GetResult().KeyPose1;
      }

      if (GetResult().Cameras != null)
      {
         // This check is made before the cameras move, so a view that was following the default
         // camera is refreshed to its new pose.
         var followsDefaultCamera = viewport.View == viewport.DefaultCamera.View;
         for (var i = 0; i < viewport.Cameras.Count; i++)
         {
            viewport.Cameras[i].Position = GetResult().Cameras[i].Position;
            viewport.Cameras[i].Rotation = GetResult().Cameras[i].Rotation;
            viewport.Cameras[i].FieldOfViewInDegrees = GetResult().Cameras[i].FieldOfViewInDegrees;
         }

         if (followsDefaultCamera)
         {
            viewport.View = viewport.DefaultCamera.View;
            viewport.UpdateProjection();
         }
      }
   }

   /// <summary>
   /// The score is evaluations per second, counted by the context and not by the loop. For example,
   /// 6000 evaluations in 4 s give 1500. Zero elapsed seconds give infinity in double arithmetic.
   /// </summary>
   private void Finish()
   {
      totalWatch.Stop();
      SetElapsedTime(totalWatch.Elapsed);
      SetIterationCount(context.GetEvaluationCount());
      double iterations = GetIterationCount();
      var elapsed = GetElapsedTime();
      SetScore(iterations / elapsed.TotalSeconds);
      SetResult(optimizer.GetResult().DeepClone());
      if (GetResult().KeyPose1 != null)
      {
         optimizer.OnPoseApplied(GetResult().KeyPose1);
      }

      if (GetResult().Appearance != null)
      {
         optimizer.OnPoseApplied(GetResult().Appearance);
      }

      ApplyResultToScene();
      viewport.DrawAndPresent();
      // Handlers receive this runner as the sender and null event arguments.
      if (completed != null)
      {
         completed(this, null);
      }
   }
}
