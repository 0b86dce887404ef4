/*
 * Builds per-camera screen-space data for the leaf Gaussians of an expansion tree and uploads one
 * camera's set to a GPU buffer. Initialize stores each Gaussian as an offset from its bone's rest
 * position. UpdatePositions moves those offsets with the current bone transforms, projects them
 * into every camera, then for each camera flags samples that heavily overlap a nearer unflagged
 * one. WriteToBuffer copies one camera's data into the preallocated array and uploads it.
 * Initialize must run before the other methods, since it creates the sample dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using Color = SharpDX.Color;

public sealed class SkinnedMeshBuilder2
{
	private sealed class SurfaceSample
	{
		public struct SampleData
		{
			public Vector2 ScreenPosition;
			public float Size;
			public float ColorCode;
		}

		private Vector3 LocalPosition;
		private float Radius;
		private Color Color;
		public Vector3 Center;
		private SampleData[] _sphereInfo;
		private bool[] _visible;

		public SurfaceSample(GaussianTreeNode node, Vector3[] bonesPositions, int numberOfCam)
		{
			// Offset from the bone's rest position, so the bone's current absolute transform later
			// carries it into place.
			LocalPosition = node.GetGaussian().Position - bonesPositions[node.GetIndex()];
			Radius = node.GetGaussian().Radius;
			_sphereInfo = new SampleData[numberOfCam];
			_visible = new bool[numberOfCam];
			Color = node.GetGaussian().Color;
		}

		public bool IsFlagged(int iCam)
		{
			return _visible[iCam];
		}

		public void SetFlag(bool value, int iCam)
		{
			_visible[iCam] = value;
		}

		public SampleData GetSample(int iCam)
		{
			return _sphereInfo[iCam];
		}

		public void ProjectToCameras(List<Camera> camList, Matrix transform)
		{
			Vector4 transformed = Vector3.Transform(LocalPosition, transform);
			Center = new Vector3(transformed.X, transformed.Y, transformed.Z);

			for (int camIndex = 0; camIndex < camList.Count; camIndex++)
			{
				Camera camera = camList[camIndex];
				Vector3 projCenter = camera.Project(Center);
				_sphereInfo[camIndex].ScreenPosition.X = projCenter.X / camera.ResolutionWidth;
				// X is normalized by width; Y is divided by height and also by the aspect ratio.
				_sphereInfo[camIndex].ScreenPosition.Y = projCenter.Y / camera.ResolutionHeight / camera.AspectRatio;

				Vector3 vs = camera.Position - Center;
				float dis = vs.Length();
				float rpix = camera.Project(Radius, dis) / camera.AspectRatio;

				// Squared projected radius relative to image height; for example, a 20 px radius
				// on a 400 px image with aspect 1 gives 0.05² = 0.0025.
				_sphereInfo[camIndex].Size = (float)Math.Pow(rpix / camera.ResolutionHeight, 2);
				_sphereInfo[camIndex].ColorCode = GetColorIntensity(Color);
			}
		}

		private float GetColorIntensity(Color col)
		{
			int colorrange = 16 * 16 * 16 * 16;
			// Packs the color as R × 65536 + G × 256 + B; for example, (1, 2, 3) gives 66051. The
			// largest value, 16777215, still fits a float exactly.
			int colorVariationNumber = (colorrange * col.R) + (col.G * 256) + col.B;

			return colorVariationNumber;
		}
	}

	private ExpansionLevels _levels;
	private Matrix[] _rigidTransforms;
	private SurfaceSample.SampleData[] _sphereInfos;
	private Dictionary<GaussianTreeNode, SurfaceSample> _spherePrevInfo;
	private List<GaussianTreeNode> _sphereSortableCluster;

	/// <summary>
	/// nclusters sizes the upload array and must be at least the number of leaf nodes; nbones must
	/// cover every bone index the nodes use.
	/// </summary>
	public SkinnedMeshBuilder2(int nbones, int nclusters)
	{
		_rigidTransforms = new Matrix[nbones];
		_sphereInfos = new SurfaceSample.SampleData[nclusters];
	}

	public int GetSampleCount()
	{
		return _spherePrevInfo.Count;
	}

	public bool IsSampleFlagged(GaussianTreeNode node, int cameraIndex)
	{
		// Unknown nodes report as unflagged instead of throwing.
		if (_spherePrevInfo.ContainsKey(node))
			return _spherePrevInfo[node].IsFlagged(cameraIndex);
		else
			return false;
	}

	public void Initialize(ExpansionLevels levels, Character3D character3D, int numberOfCams)
	{
		Initialize(levels, character3D.Bones.Select(x => x.GetAbsoluteTransform(character3D.TPose).TranslationVector).ToArray(), numberOfCams);
	}

	public void Initialize(ExpansionLevels levels, Vector3[] bonesPositions, int numberOfCams)
	{
		_levels = levels;

		_spherePrevInfo = new Dictionary<GaussianTreeNode, SurfaceSample>();
		// Add throws if the last level contains the same node twice.
		foreach (var node in levels.GetLastLevel())
			_spherePrevInfo.Add(node, new SurfaceSample(node, bonesPositions, numberOfCams));

		_sphereSortableCluster = _spherePrevInfo.Keys.ToList();
	}

	public void UpdatePositions(Character3D character, Pose3D tPose, List<Camera> camList)
	{
		character.CopyAbsoluteBoneTransformsTo(tPose, _rigidTransforms);
		UpdatePositions(_rigidTransforms, camList);
	}

	public void UpdatePositions(Matrix[] rigidTransforms, List<Camera> camList)
	{
		foreach (var node in _spherePrevInfo.Keys)
		{
			_spherePrevInfo[node].ProjectToCameras(camList, rigidTransforms[node.GetIndex()]);
		}

		UpdateSphereGlobalPosition(camList);
	}

	private void UpdateSphereGlobalPosition(List<Camera> camList)
	{
		for (int iCam = 0; iCam < camList.Count; iCam++)
		{
			UpdateSphereLightManager(camList, iCam);
		}
	}

	private void UpdateSphereLightManager(List<Camera> camList, int iCam)
	{
		Camera camera = camList[iCam];
		// Sorting nearest first means a sample can only be flagged by one closer to this camera.
		List<GaussianTreeNode> sorted3DSpheresByDistance = _sphereSortableCluster.OrderBy(node => CalculateDistance(camera, _spherePrevInfo[node]))
			.ToList();

		for (int iLight = 0; iLight < sorted3DSpheresByDistance.Count; iLight++)
		{
			_spherePrevInfo[sorted3DSpheresByDistance[iLight]].SetFlag(false, iCam);
		}

		// Greedy pass: flagged samples are skipped and never suppress others. Each unflagged
		// sample flags every farther sample whose falloff overlap exceeds 0.9 × HalfValue of the
		// farther sample's size.
		for (int iLight = 0; iLight < sorted3DSpheresByDistance.Count; iLight++)
		{
			SurfaceSample source = _spherePrevInfo[sorted3DSpheresByDistance[iLight]];
			if (source.IsFlagged(iCam))
				continue;

			SurfaceSample.SampleData sourceData = source.GetSample(iCam);
			for (int iLightTmp = iLight + 1; iLightTmp < sorted3DSpheresByDistance.Count; iLightTmp++)
			{
				SurfaceSample destination = _spherePrevInfo[sorted3DSpheresByDistance[iLightTmp]];
				SurfaceSample.SampleData destinationData = destination.GetSample(iCam);
				float dis = (destinationData.ScreenPosition - sourceData.ScreenPosition).Length();
				float overlap = FrameRenderer.ComputeFalloff(dis * dis, sourceData.Size, destinationData.Size);
				float half = FrameRenderer.HalfValue(destinationData.Size);
				if (overlap > 0.9f * half)
				{
					destination.SetFlag(true, iCam);
				}
			}
		}
	}

	private static float CalculateDistance(Camera cam, SurfaceSample sample)
	{
		return (cam.Position - sample.Center).Length();
	}

	public void WriteToBuffer(SharpDX.Toolkit.Graphics.Buffer spheres, int cameraIndex)
	{
		int i = 0;
		// Buffer entries follow the dictionary's key enumeration order; Discard replaces the
		// buffer's previous contents.
		foreach (var node in _spherePrevInfo.Keys)
		{
			var info = _spherePrevInfo[node];
			_sphereInfos[i++] = info.GetSample(cameraIndex);
		}
		spheres.SetData<SurfaceSample.SampleData>(_sphereInfos, 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
	}

}
