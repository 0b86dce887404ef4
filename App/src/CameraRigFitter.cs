/*
 * Blends two textures in a render pass, runs a pose solver over each character of a capture
 * session in time-sliced batches, draws diamond markers along one bone's path between frames, and
 * fits a rig of cameras to marker observations. CharacterPoseSolver chains two solver
 * configurations through one optimizer: the second evaluator reuses the pose the first produced,
 * and batches are re-queued on the dispatcher until the optimizer is ready or paused.
 * CameraRigFitter works in four steps: it samples cameras and frames, aligns each camera pairwise
 * to the first sampled one, refines all of them with a simplex search, and scores the result. It
 * writes into the project's cameras as it works and keeps its own copies of the fitted poses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cytaRia;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Render pass that binds two source textures to the effect and runs it with opaque blending, so
/// the shader output replaces the target instead of being blended with it.
/// </summary>
public class TwoTextureBlendPass : RenderPass
{
	protected EffectParameter FirstTextureParameter;

	protected EffectParameter SecondTextureParameter;

	public TwoTextureBlendPass(ContentManager content, string name, PixelFormat rthFormat, int i, int j) :
		base(content, name, rthFormat, i, j)
	{
		// Both parameters are looked up once here, so each BlendTextures call only sets resources
		// on them.
		this.FirstTextureParameter = this.effect.Parameters[ResourceStrings4.GetString(-194523590)];
		this.SecondTextureParameter = this.effect.Parameters[ResourceStrings4.GetString(-194523595)];
		// Every sampler of the effect is set to linear filtering with clamped addressing.
		RenderPass.SetSamplers(this.effect, this.device.SamplerStates.LinearClamp);
	}

	/// <summary>
	/// Binds the first and second textures, switches the device to opaque blending and returns what
	/// Apply6 produces.
	/// </summary>
	public virtual Texture2DBase BlendTextures(Texture2DBase firstTexture, Texture2DBase secondTexture)
	{
		this.FirstTextureParameter.SetResource(firstTexture);
		this.SecondTextureParameter.SetResource(secondTexture);
		device.SetBlendState(device.BlendStates.Opaque);
		return Apply6();
	}
}

/// <summary>
/// Solves poses one character at a time, driving a primary and a secondary solver through a shared
/// optimizer and redrawing the scene while it works.
/// </summary>
internal sealed class CharacterPoseSolver : AnimationPlayerBase2
{
	private DefaultConfig primarySolver;

	private SolverSettings secondarySolver;

	private OptimizerBase optimizer;

	private SkinDeformPass skinPass;

	private int characterIndex;

	public CharacterPoseSolver(MotionCaptureSession scene)
		: base(scene)
	{
		this.primarySolver = new DefaultConfig();
		this.secondarySolver = new SolverSettings();
		this.primarySolver.setup = this.SceneController;
		this.secondarySolver.setup = this.SceneController;
		// Both the skinning pass and the optimizer are created with the same size argument that
		// StartSolvers and ReloadPrimary later pass to the evaluators and to Prepare.
		this.skinPass = new SkinDeformPass(scene.Scene.ContentManagers[0], this.SceneController, 32);
		this.optimizer = new OptimizerBase(32, 39);
	}

	public override void Initialize2()
	{
		base.Initialize2();
		// The skinning pass attaches to the scene controller only after base initialization has
		// run.
		this.skinPass.Attach(this.SceneController);
	}

	/// <summary>
	/// Smooths the project, clears the optimizer, loads the selected character from the scene and
	/// pushes both solver setups back into the scene.
	/// </summary>
	public void SyncPoses()
	{
		JitterRemover.SmoothProjectOnUi(this.context, false);
		this.optimizer.Reset();
		this.SceneController.LoadFromScene(this.context, this.SceneController.SelectedCharacterIndex);

		this.primarySolver.ApplyTo(this.context.Scene);
		this.secondarySolver.ApplyTo(this.context.Scene);
	}

	protected override void ResetTrack()
	{
		// Forces at least one filter pass: 0 becomes 1, while 3 stays 3.
		this.context.TrajectoryFilterPasses = Math.Max(this.context.TrajectoryFilterPasses, 1);
		this.ScheduleFrames(this.context.Project.RegionOfInterest.BeginFrame, this.context.Project.RegionOfInterest.EndFrame, this.context.TrajectoryFilterPasses);
	}

	protected override void Run()
	{
		UpdateProgress();
		// Character solving always restarts at index 0. FlushRenderingFlags then advances the
		// index until every character has been processed.
		this.characterIndex = 0;

		this.StartSolvers();
	}

	/// <summary>
	/// Runs once per character. The primary evaluator reloads that character through ReloadPrimary,
	/// and the secondary evaluator's callback copies the primary's extracted pose into the selected
	/// character's KeyPose1 before the secondary solver runs. Both evaluators are assigned to the
	/// optimizer in this order, and then ProcessBatch starts the first batch.
	/// </summary>
	private void StartSolvers()
	{
		// start solver with the character at characterIndex
		PoseEvaluator primaryEvaluator = new PoseEvaluator(this.primarySolver, this.skinPass, 32, this.ReloadPrimary);
		primaryEvaluator.SetIndex(this.primarySolver.GetMaxIterations());
		this.optimizer.Assign(primaryEvaluator, null);

		// pose solver
		PoseEvaluator secondaryEvaluator = new PoseEvaluator(this.secondarySolver, this.skinPass, 32,
			delegate
			{
				evveTix.CharacterAnimation.Pose3D pose = this.primarySolver.ExtractPose();
				this.secondarySolver.setup.GetCharacterFrames()[this.SceneController.SelectedCharacterIndex].KeyPose1 = pose;
				this.skinPass.Prepare(this.SceneController, 32);
				this.secondarySolver.ApplyTo(this.context.Scene);
			});
		secondaryEvaluator.SetIndex(this.secondarySolver.GetMaxIterations());
		this.optimizer.Assign(secondaryEvaluator, null);

		this.ProcessBatch();
	}

	/// <summary>
	/// Loads the character at characterIndex, not the UI selection, so each pass of the
	/// per-character loop solves its own character.
	/// </summary>
	private void ReloadPrimary()
	{
		this.SceneController.LoadFromScene(this.context, this.characterIndex);
		this.skinPass.Prepare(this.SceneController, 32);
		this.primarySolver.ApplyTo(this.context.Scene);
	}

	protected override void FlushRenderingFlags()
	{
		// Called when a batch finishes, whether the optimizer is ready or solving was paused. It
		// moves to the next character, and after the last one it runs the base finish and unlocks
		// the cost function options.
		this.characterIndex = this.characterIndex + 1;
		if (this.characterIndex < this.context.CharacterCount)
		{
			this.StartSolvers();
		}
		else
		{
			base.FlushRenderingFlags();
			this.context.Scene.CostFunctionOptions.SetLocked(false);
		}
	}

	protected override void ApplyPose(PoseStore activeCharacter3D, evveTix.CharacterAnimation.Pose3D rM)
	{
		// KeyPose3 and KeyPose1 each receive the result of their own Clone call.
		activeCharacter3D.KeyPose3 = rM.Clone();
		activeCharacter3D.KeyPose1 = rM.Clone();
	}

	protected override evveTix.CharacterAnimation.Pose3D ReadPose()
	{
		// While the optimizer holds an entry, the pose comes from its root, which must be a
		// PoseSequence or the cast throws. Otherwise the secondary solver's pose is used.
		if (this.optimizer.GetFirst() != null)
		{
			return ((PoseSequence)this.optimizer.GetFirst().GetRoot()).ExtractPose();
		}
		return this.secondarySolver.ExtractPose();
	}

	protected override void ProcessBatch()
	{
		this.BatchStopwatch.Start();
		TimeSpan previousElapsed = TimeSpan.Zero;
		do
		{
			this.optimizer.Clear();
			// The elapsed time is read before FlushRedraw, so the time spent redrawing in this
			// pass counts toward the limit only on the next check.
			previousElapsed = this.BatchStopwatch.Elapsed;

			// show the internal solution from time to time in the GUI
			if (this.optimizer.GetProgress() < 90)
			{
				this.FlushRedraw();
			}
		} // solve until convergence, pause or the batch time is used up
		while (!this.optimizer.IsReady() && !this.IsPaused() && previousElapsed < this.MaxBatchDuration);

		// The stopwatch is reset, not restarted, so each batch measures its time from zero once
		// Start is called again.
		this.BatchStopwatch.Reset();

		// show the final solution
		if (this.optimizer.IsReady())
		{
			this.ApplyCurrentPose();
		}

		// finalize the solving if converged or paused
		if (this.optimizer.IsReady() || this.IsPaused())
		{
			this.FlushRenderingFlags();
		}
		else
		{
			// solver didn't converge, continue with the optimization
			this.context.Dispatcher.BeginInvoke(GetDispatcherPriority(), (Action)(delegate
			{
				this.ProcessBatch();
			}));
		}
	}

	protected override void FlushRedraw()
	{
		// Redraws are throttled: nothing happens until RedrawInterval has passed since the last
		// Restart.
		if (this.RedrawStopwatch.Elapsed > this.RedrawInterval)
		{
			this.optimizer.FinishGeneration();
			this.ApplyCurrentPose();
			this.context.Scene.DrawAndPresent();
			this.RedrawStopwatch.Restart();
		}
	}

	protected override string Caption
	{ get {
		return ResourceStrings4.GetString(-194613941);
	} }

	public override void Dispose()
	{
		// All four helpers are disposed before the base class.
		DisposableHelper.SafeDispose(new object[]{ this.primarySolver, this.secondarySolver, this.skinPass, this.optimizer });
		base.Dispose();
	}
}

/// <summary>
/// Instanced layer that places one stretched diamond per frame step of a bone's trajectory inside
/// the region of interest. Drawing is done in Prepare, and Render is empty.
/// </summary>
public sealed class BoneDirectionLayer : InstanceBufferRenderer
{
	public bool ShowDirections;

	public MotionProject Animation;

	public evveTix.CharacterAnimation.Character3D Character;

	public evveTix.CharacterAnimation.TimelineClip HighlightClip;

	public BoneDirectionLayer()
	{
		this.UseLighting = true;
	}

	protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
	{
		// Every instance shares this diamond mesh, and DiamondPrimitive.GetCenterOffset is used to
		// scale and orient it in Prepare.
		return DiamondPrimitive.CreateDiamondVertices();
	}

	public override void ApplyDefaults(Scene2 scene)
	{
		base.ApplyDefaults(scene);

		// Back faces are culled for this layer on top of the base defaults.
		this.RasterizerState = scene.GraphicsDevice.RasterizerStates.CullBack;
	}

	public override void Render(Scene2 scene)
	{
	}

	public override void Prepare(Scene2 scene)
	{
		// Nothing is drawn without an animation that has frames, a character, and ShowDirections
		// set.
		if (this.Animation != null && this.Animation.FramesCount > 0 && this.Character != null && this.ShowDirections)
		{
			CharacterViewport viewport = (object)scene as CharacterViewport;
			evveTix.CharacterAnimation.Bone3D bone3d = null;
			if (viewport != null)
			{
				bone3d = viewport.SelectedBone;
			}

			// The bone selected in a CharacterViewport is used when there is one, otherwise the
			// character's root.
			evveTix.CharacterAnimation.Bone3D activeBone = bone3d ?? this.Character.Root;

			int beginFrame = this.Animation.RegionOfInterest.BeginFrame;
			// The end is clamped to the last existing frame. Example: region 10..14 with 100
			// frames gives 4 slots, one per step 10→11 through 13→14, filled at indices 0..3.
			int endFrame = Math.Min(this.Animation.RegionOfInterest.EndFrame, this.Animation.FramesCount - 1);
			InstanceData[] instanceData = new InstanceData[endFrame - beginFrame];
			bool useMultipleInstances = false;
			for (int frame = beginFrame; frame <= endFrame; ++frame)
			{
				int currentInstanceData = frame - beginFrame - 1; // array indices starts from 0
				// Joint positions are computed lazily from KeyPose1 through absolute bone matrices
				// and cached on the frame, so later calls reuse them.
				if (this.Animation.GetFrames()[frame].JointPositions == null)
				{
					this.Animation.GetFrames()[frame].JointPositions = new Vector3[this.Character.Bones.Count];
					this.Animation.GetFrames()[frame].BoneMatrices = this.Character.ToAbsolutePose(this.Animation.GetFrames()[frame].KeyPose1);
					for (int b = 0; b < this.Character.Bones.Count; b++)
					{
						this.Animation.GetFrames()[frame].JointPositions[b] = this.Animation.GetFrames()[frame].BoneMatrices[b].TranslationVector;
					}
				}

				// The first frame only supplies the start point, so instances begin at the frame
				// after beginFrame. If the region holds a single frame, nothing is drawn.
				if (this.Animation.GetFrames()[frame].JointPositions != null && frame > beginFrame)
				{
					useMultipleInstances = true;
					instanceData[currentInstanceData].Color = new Vector4(0, 1, 0, 1);
					// The position is taken at the index that activeBone.GetDepth() returns, in
					// both the previous and the current frame.
					Vector3 p1 = this.Animation.GetFrames()[frame - 1].JointPositions[activeBone.GetDepth()];
					Vector3 p2 = this.Animation.GetFrames()[frame].JointPositions[activeBone.GetDepth()];
					Vector3 dir = p2 - p1;
					Matrix rotation = VectorAngles.RotationMatrixBetween(DiamondPrimitive.GetCenterOffset(), dir);
					// Stretches the diamond along its center axis to span the step. Example: a
					// step of length 2 and a center offset of length 0.5 give s = 4, with x and z
					// fixed at 0.4, and the result is rotated onto dir and moved to p1.
					float s = dir.Length() / DiamondPrimitive.GetCenterOffset().Length();
					instanceData[currentInstanceData].Transform = Matrix.Scaling(.4f, s, .4f) * rotation * Matrix.Translation(p1);

					// Steps that end inside the highlight clip, after its first frame up to and
					// including its last, are drawn opaque blue instead of green.
					if (this.HighlightClip != null && frame > this.HighlightClip.BeginFrame && frame <= this.HighlightClip.EndFrame)
					{
						instanceData[currentInstanceData].Color = Color.Blue.ToVector4();
						instanceData[currentInstanceData].Color.W = 1;
					}
				}
			}
			if (useMultipleInstances)
			{
				this.Draw(scene, instanceData);
			}
		}
	}
}

/// <summary>
/// Fits the poses of several cameras from 2D marker observations on a random sample of calibration
/// frames, then keeps the fitted poses and a cost for this trial.
/// </summary>
internal sealed class CameraRigFitter
{
	private readonly MotionProject project;
	/// <summary>
	/// camera indices to be fitted. The first one is the reference
	/// </summary>
	private readonly int[] cameraIndices;
	private readonly float inlierThreshold;
	/// <summary>
	/// The number of cameras that are going to be fitted
	/// </summary>
	private readonly int cameraCount;
	/// <summary>
	/// index of the reference camera
	/// </summary>
	private readonly int referenceCameraIndex;
	/// <summary>
	/// initial reference camera position in global coordinates
	/// </summary>
	private readonly Vector3 referencePosition;
	/// <summary>
	/// initial reference camera rotation in global coordinates
	/// </summary>
	private readonly Quaternion referenceRotation;
	/// <summary>
	/// initial distance between camera 1 and camera 2
	/// </summary>
	private float initialDistance;
	/// <summary>
	/// Randomized camera indices
	/// </summary>
	private int[] shuffledCameras;
	/// <summary>
	/// random set of frames used for fitting and evaluating the cameras
	/// </summary>
	private int[] sampleFrames;
	/// <summary>
	/// Copies of the fitted cameras
	/// </summary>
	private evveTix.Optics.Camera[] cameras;
	private readonly ReprojectionAnalyzer analyzer;
	private readonly double cost;
	/// <summary>
	/// Cameras are valid and could be fitted
	/// </summary>
	private readonly bool isValid;
	/// <summary>
	/// The random generator and the three fit statistics are static, so they are shared by every
	/// fitter and accumulate across all of them.
	/// </summary>
	private static readonly System.Random random = new System.Random();

	private static int goodFits = 0;
	private static int fitAttempts = 0;
	private static double bestFitCost = double.MaxValue;

	public CameraRigFitter(MotionProject project, int[] cameraIndices, int cameraCount, float inlierThreshold)
	{
		this.project = project;
		this.cameraIndices = cameraIndices;
		this.cameraCount = cameraCount;
		this.inlierThreshold = inlierThreshold;
		this.referenceCameraIndex = cameraIndices[0];
		this.referencePosition = project.GetCameras()[this.referenceCameraIndex].Position;
		this.referenceRotation = project.GetCameras()[this.referenceCameraIndex].Rotation;
		// The order matters: PrepareSamples fills shuffledCameras and sampleFrames, which the
		// analyzer and the alignment both read, and the reference pose is captured before anything
		// moves the cameras. When alignment fails, no optimization runs and the cost keeps its
		// default of 0.
		this.PrepareSamples();

		this.analyzer = new ReprojectionAnalyzer(project, this.shuffledCameras);
		this.isValid = this.AlignCameras();
		if (this.isValid)
		{
			this.Optimize();

			this.cost = this.EvaluateCost();
		}
	}

	/// <summary>
	/// Gets the global result of the fitting
	/// </summary>
	/// <returns>the cost of the fitted cameras</returns>
	public double GetCost()
	{
		return this.cost;
	}

	public bool IsValid
	{
		get {return this.isValid;}
	}

	private void PrepareSamples()
	{
		// The first cameraCount cameras of cameraIndices are fitted, in random order, so the
		// reference cameraIndices[0] is always among them. The pairs are aligned to the first of
		// the shuffled cameras. At least two are needed, because cameras[1] is read below.
		this.shuffledCameras = CameraRigFitter.PickRandom(this.cameraIndices.Take(this.cameraCount).ToArray(), this.cameraCount);
		this.cameras = this.shuffledCameras.Select(this.CloneCamera).ToArray();

		// get initial reference positions
		Vector3 dP = this.cameras[1].Position - this.cameras[0].Position;
		this.initialDistance = dP.Length();

		// there must be at least 8 frames to pick the random sample from
		evveTix.CharacterAnimation.TimelineClip region3 = this.project.RegionOfInterest;
		if (region3.FramesCount < 8)
		{
			throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194636465));
		}

		// prepare a randomized set of frames
		int[] regionSequence = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Range(region3.BeginFrame, region3.FramesCount));
		this.sampleFrames = CameraRigFitter.PickRandom(regionSequence, 8);
	}

	/// <summary>
	/// Draws targetCount distinct entries without replacement, removing each pick from a working
	/// list. If targetCount exceeds the input length, the list runs empty and the indexer throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private static int[] PickRandom(int[] indices, int targetCount)
	{
		List<int> list = new List<int>(indices);
		List<int> result = new List<int>(targetCount);
		for (int count = targetCount; count > 0; --count)
		{
			int itemIndex = CameraRigFitter.random.Next(list.Count);
			result.Add(list[itemIndex]);
			list.RemoveAt(itemIndex);
		}
		return result.ToArray();
	}

	private bool AlignCameras()
	{
		// Every pair uses shuffledCameras[0] as its reference. Alignment only writes the other
		// camera of the pair, so the reference stays fixed for all pairs. If one pair fails,
		// cameras aligned earlier keep their new poses in the project.
		for (int cameraIndex = 1; cameraIndex < this.cameraCount; ++cameraIndex)
		{
			int reference = this.shuffledCameras[0];
			int otherCamera = this.shuffledCameras[cameraIndex];
			if (!this.AlignCameraPair(reference, otherCamera))
			{
				return false; //give up if fails
			}

			// store the resulting transformation
			evveTix.Optics.Camera resultingCamera = this.project.GetCameras()[this.shuffledCameras[cameraIndex]];
			this.cameras[cameraIndex].Position = resultingCamera.Position;
			this.cameras[cameraIndex].Rotation = resultingCamera.Rotation;
		}
		return true;
	}

	private bool AlignCameraPair(int reference, int rotationallyAligned)
	{
		// prepare points
		Vector2[] pF = new Vector2[this.sampleFrames.Length];
		Vector2[] pL = new Vector2[this.sampleFrames.Length];
		// Only the highlight flags of the sampled frames are left set, which marks the frames this
		// pair uses.
		for (int m = 0; m < this.project.GetCalibrationFrames().Length; ++m)
		{
			this.project.GetCalibrationFrames()[m].IsHighlighted[0] = false;
		}

		// prepare corresponding 2d points
		for (int frameIndex = 0; frameIndex < this.sampleFrames.Length; ++frameIndex)
		{
			int randomFrame = this.sampleFrames[frameIndex];
			this.project.GetCalibrationFrames()[randomFrame].IsHighlighted[0] = true;
			var mp2D = this.project.GetCalibrationFrames()[randomFrame].MarkerPositions2D;
			// Marker 0 of each sampled frame gives one correspondence between the two views. The
			// points are normalized per camera so that both share a scale independent of
			// resolution.
			pF[frameIndex] = this.NormalizeMarker(mp2D[reference, 0], reference);
			pL[frameIndex] = this.NormalizeMarker(mp2D[rotationallyAligned, 0], rotationallyAligned);
		}

		// solve camera transformations
		Matrix[] q;
		try
		{
			// The aligner can return several candidate transformations, and an ArgumentException
			// from it counts as a failed pair.
			q = ShapeAligner.AlignShapes(pF, pL);
		}
		catch (ArgumentException)
		{
			return false;
		}

		evveTix.Optics.Camera result = this.SelectBestCamera(q, reference, rotationallyAligned);
		if (result == null)
		{
			return false;
		}

		// PairCost left the project camera at the last candidate it tried, so the best one is
		// written back here.
		this.project.GetCameras()[rotationallyAligned].Rotation = result.Rotation;
		this.project.GetCameras()[rotationallyAligned].Position = result.Position;
		return true;
	}

	private evveTix.Optics.Camera SelectBestCamera(Matrix[] m, int reference, int rotationallyAligned)
	{
		// pick the candidate with the lowest reprojection error
		evveTix.Optics.Camera best = null;
		// If no candidate scores below float.MaxValue, the method returns null, which makes the
		// pair fail.
		double bestCost = float.MaxValue;
		for (int mi = 0; mi < m.Length; ++mi)
		{
			evveTix.Optics.Camera c = this.CandidateCamera(m[mi], reference, rotationallyAligned);
			double cost = this.PairCost(c, reference, rotationallyAligned);
			if (cost < bestCost)
			{
				bestCost = cost;
				best = c;
			}
		}
		CameraRigFitter.fitAttempts++;
		// Pairs whose best cost is below 1000 are counted as good fits, and the lowest such cost
		// is kept in the shared statistics.
		if (bestCost < 1000)
		{
			CameraRigFitter.goodFits++;
			if (bestCost < CameraRigFitter.bestFitCost)
			{
				CameraRigFitter.bestFitCost = bestCost;
			}
		}
		return best;
	}

	private evveTix.Optics.Camera CandidateCamera(Matrix aligningTransformation, int reference, int rotationallyAligned)
	{
		// The alignment's translation is rotated into world space by the reference camera's
		// rotation and then offset by its position. The rotation part, with the translation
		// removed, is composed after the reference rotation.
		Vector3 referenceCameraGridSpacePosition = Vector3.Transform(aligningTransformation.TranslationVector, this.project.GetCameras()[reference].Rotation);

		// compute transformation
		Matrix outerT = aligningTransformation;
		outerT.TranslationVector = Vector3.Zero;
		outerT.M44 = 1;
		Vector3 scale;
		Quaternion rotation;
		Vector3 translation;
		outerT.Decompose(out scale, out rotation, out translation);

		evveTix.Optics.Camera result = this.project.GetCameras()[rotationallyAligned].Clone();
		result.Rotation = this.project.GetCameras()[reference].Rotation * rotation;
		result.Position = referenceCameraGridSpacePosition + this.project.GetCameras()[reference].Position;
		return result;
	}

	/// <summary>
	/// Each candidate is tried by writing it into the project camera. Then each sampled frame's
	/// marker rays are intersected, and the reprojection errors of both cameras are summed.
	/// </summary>
	private double PairCost(evveTix.Optics.Camera r, int reference, int rotationallyAligned)
	{
		this.project.GetCameras()[rotationallyAligned].Rotation = r.Rotation;
		this.project.GetCameras()[rotationallyAligned].Position = r.Position;
		double totalCost = 0;
		for (int frameIndex = 0; frameIndex < this.sampleFrames.Length; ++frameIndex)
		{
			ReprojectionAnalyzer.IntersectMarkerRays(this.sampleFrames[frameIndex], this.project, reference, rotationallyAligned, 0);
			totalCost += ReprojectionAnalyzer.ReprojectionErrorOf(this.sampleFrames[frameIndex], this.project, reference, 0);
			totalCost += ReprojectionAnalyzer.ReprojectionErrorOf(this.sampleFrames[frameIndex], this.project, rotationallyAligned, 0);
		}
		return totalCost;
	}

	private Vector2 NormalizeMarker(Vector2 markerPosition, int cameraIndex)
	{
		// The clone is placed at the origin with no rotation, so projecting (0, 1, -1) gives the
		// pixel row of a point one unit up at unit depth. Its distance from the image center is
		// then used to divide both coordinates.
		evveTix.Optics.Camera frustumCamera = this.project.GetCameras()[cameraIndex].Clone();
		frustumCamera.Position = Vector3.Zero;
		frustumCamera.Rotation = Quaternion.Identity;
		Vector3 p3 = frustumCamera.Project(new Vector3(0, 1, -1));

		// the height of the frustum at z = 1
		float h = -p3.Y + (this.project.GetCameras()[cameraIndex].ResolutionHeight / 2f);

		Vector2 converted = this.ToCenteredCoordinates(markerPosition, cameraIndex);
		converted.X /= h;
		converted.Y /= h;
		return converted;
	}

	/// <summary>
	/// Moves the origin to the image center and flips Y so that it points up. Example: 640×480 with
	/// pixel (400, 100) gives (80, 140).
	/// </summary>
	private Vector2 ToCenteredCoordinates(Vector2 p, int meshIndex)
	{
		float w = this.project.GetCameras()[meshIndex].ResolutionWidth / 2;
		float h = this.project.GetCameras()[meshIndex].ResolutionHeight / 2;
		float x = p.X - w;
		float y = -p.Y + h;
		Vector2 converted = new Vector2
		{
			X = x,
			Y = y
		};
		return converted;
	}

	/// <summary>Refines the cameras with a simplex optimization</summary>
	private void Optimize()
	{
		CameraCalibrationProblem c = new CameraCalibrationProblem(this.project, this.shuffledCameras, this.sampleFrames);
		// The search starts from an all-zero parameter vector, and ApplyInitialState is called on
		// the problem after minimizing. RestoreReference then puts the reference camera back at
		// its initial pose before the results are copied into the fitter's own camera array.
		SimplexOptimizer2 b = new SimplexOptimizer2(c, 150);
		b.SetMinimumStep(0.1);
		evveTix.Optimization.DoubleVector x1 = new evveTix.Optimization.DoubleVector(c.GetParameterCount(), 0);
		b.Minimize(x1);
		c.ApplyInitialState();
		this.RestoreReference();
		for (int cameraIndex = 0; cameraIndex < this.cameraCount; ++cameraIndex)
		{
			evveTix.Optics.Camera result = this.project.GetCameras()[this.shuffledCameras[cameraIndex]];
			this.cameras[cameraIndex].Position = result.Position;
			this.cameras[cameraIndex].Rotation = result.Rotation;
		}
	}

	/// <summary>
	/// Moves all cameras to compensate for the move of the reference camera
	/// </summary>
	private void RestoreReference()
	{
		// rotate the camera set so that the reference camera gets its initial rotation
		evveTix.Optics.Camera reference = this.project.GetCameras()[this.referenceCameraIndex];
		// This rotation carries the reference camera's current orientation back to its initial
		// one. Applying it to every camera, including the reference, rotates the rig as one rigid
		// body about the world origin.
		Quaternion to = this.referenceRotation * Quaternion.Invert(reference.Rotation);

		to.Normalize();

		// move other cameras the same way
		for (int c = 0; c < this.cameraCount; ++c)
		{
			evveTix.Optics.Camera current = this.project.GetCameras()[this.shuffledCameras[c]];
			Vector3 newTr = Vector3.Transform(current.Position, to);
			Quaternion newRot = to * current.Rotation;
			newRot.Normalize();
			current.Position = newTr;
			current.Rotation = newRot;
		}

		// avoid translation
		Vector3 d = reference.Position - this.referencePosition;
		for (int sensorIndex = 0; sensorIndex < this.cameraCount; ++sensorIndex)
		{
			this.project.GetCameras()[this.shuffledCameras[sensorIndex]].Position =
				this.project.GetCameras()[this.shuffledCameras[sensorIndex]].Position - d;
		}
	}

	/// <summary>Gets the global result of the fitting</summary>
	/// <returns>The per-frame result plus the direction penalty</returns>
	private double EvaluateCost()
	{
		// Triangulates the frames and flags the markers within inlierThreshold. The inlier count
		// is divided by the number of frames in the region, and the direction term is added to the
		// result.
		this.analyzer.TriangulateFrames();
		this.analyzer.FlagInlierMarkers(this.inlierThreshold);
		double costEpipolar = this.analyzer.CountInliers(false);
		double _cost = costEpipolar / this.project.RegionOfInterest.FramesCount;
		double cost = _cost + this.DirectionPenalty();
		return cost;
	}

	private double DirectionPenalty()
	{
		// sum up the angle between the corresponding directions
		float cost = 0;
		for (int p = 0; p < this.analyzer.markerPairs.Count; ++p)
		{
			// The keys and values of the marker pairs index into shuffledCameras, and the absolute
			// angles between the viewing directions of each pair are summed.
			int i1 = this.shuffledCameras[this.analyzer.markerPairs[p].Key];
			int i2 = this.shuffledCameras[this.analyzer.markerPairs[p].Value];
			float d = VectorAngles.AngleBetween(this.project.GetCameras()[i1].Direction, this.project.GetCameras()[i2].Direction);
			cost += Math.Abs(d);
		}

		// penalize deviation from the ideal rotation
		float angleCost = 1 * MathUtil.Pi / 8 * this.analyzer.markerPairs.Count;
		double parallelCost = 0;
		if (cost < angleCost)
		{
			parallelCost = -100 * ((angleCost - cost) / angleCost);
		}

		return parallelCost;
	}

	/// <summary>
	/// Writes this fitter's saved poses back into the project cameras, replacing whatever poses
	/// they hold at that moment.
	/// </summary>
	public void ApplyPoses()
	{
		// move result to global cameras
		for (int cameraIndex = 0; cameraIndex < this.cameraCount; ++cameraIndex)
		{
			evveTix.Optics.Camera result = this.project.GetCameras()[this.shuffledCameras[cameraIndex]];
			result.Position = this.cameras[cameraIndex].Position;
			result.Rotation = this.cameras[cameraIndex].Rotation;
		}
	}

	/// <summary>
	/// Repeats the triangulation and inlier flagging from EvaluateCost with this fitter's
	/// threshold, without computing a cost.
	/// </summary>
	public void ResetSolver()
	{
		this.analyzer.TriangulateFrames();
		this.analyzer.FlagInlierMarkers(this.inlierThreshold);
	}

	/// <summary>
	/// Highlight the frames used for accuracy evaluation
	/// </summary>
	public void HighlightSelected()
	{
		for (int m = 0; m < this.project.GetCalibrationFrames().Length; ++m)
		{
			this.project.GetCalibrationFrames()[m].IsHighlighted[0] = false;
		}
		for (int i = 0; i < this.sampleFrames.Length; ++i)
		{
			this.project.GetCalibrationFrames()[this.sampleFrames[i]].IsHighlighted[0] = true;
		}
	}

	private evveTix.Optics.Camera CloneCamera(int hardwareCameraIndex)
	{
		return this.project.GetCameras()[hardwareCameraIndex].Clone();
	}
}
