/*
 * Holds the per-frame results of a multi-camera calibration: 3D marker positions with validity,
 * inlier and ground-plane flags, plus per camera 2D positions, occlusion and misdetection.
 * Per-marker arrays are indexed by marker; per-camera arrays are indexed [cameraIndex,
 * markerIndex], both sized by the constructor. Detected blobs, Kinect skeletons, skeleton
 * calibration results and DNN poses are left null until assigned. The nested skeleton types form a
 * body-id to joint-id to joint tree that clones deeply.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using zalleLixSkeletonModels.Kinect2;

namespace evveTix.MotionCapture.Calibration
{
	/// <summary>
	/// The results of calibration for one frame.
	/// </summary>
	public class CalibrationFrame
	{
		/// <summary>
		/// The constructor replaces these one-element defaults with arrays of markersPerFrame
		/// entries.
		/// </summary>
		public Vector3[] MarkerPosition3D = new Vector3[] { Vector3.Zero };
		public bool[] MarkerPosition3DValid = new bool[] { false };
		public bool[] IsInlier = new bool[] { false };
		public bool[] IsGroundPlane = new bool[] { false };

		/// <summary>[cameraIndex, markerIndex]</summary>
		public Vector2[,] MarkerPositions2D;
		public bool[,] Occlusion;
		/// <summary>Not serialized. Set if the track at this camera is recognized as a misdetection.</summary>
		[NonSerialized] public bool[,] Misdetect;
		/// <summary>Not serialized.</summary>
		[NonSerialized] public bool[] IsHighlighted = new bool[] { false };

		/// <summary>
		/// Not allocated by the constructor; null until filled.
		/// </summary>
		internal BlobFinder.BlobEllipse[][] DetectedBlobs;
		internal bool[][] DetectedBlobFlags;
		internal Vector3[,] CameraPositions3D;

		public K2SkeletonFrame[] KinectSkeletons;
		public int[][] KinectSkeletonBodyIds;
		public SkeletonCalibrationResultData KinectSkeletonCalibrationResult;
		public MotionCaptureSession.DnnPoseOutputContainer[] DnnPoses;

		/// <summary>
		/// With two cameras and the default of one marker, each 2D array is [2, 1] and each
		/// per-marker array has one entry.
		/// </summary>
		public CalibrationFrame(int cameraCount, int markersPerFrame = 1)
		{
			this.MarkerPositions2D = new Vector2[cameraCount, markersPerFrame];
			this.MarkerPosition3D = new Vector3[markersPerFrame];
			this.MarkerPosition3DValid = new bool[markersPerFrame];
			this.IsInlier = new bool[markersPerFrame];
			this.IsGroundPlane = new bool[markersPerFrame];
			this.Occlusion = new bool[cameraCount, markersPerFrame];
			this.Misdetect = new bool[cameraCount, markersPerFrame];
			this.IsHighlighted = new bool[markersPerFrame];
			this.CameraPositions3D = new Vector3[cameraCount, markersPerFrame];
		}

		public bool IsOccluded(int cameraIndex, int markerIndex)
		{
			// A null array means not occluded; indices outside the constructed sizes still throw.
			return this.Occlusion != null && this.Occlusion[cameraIndex, markerIndex];
		}

		public bool IsMisdetected(int cameraIndex, int markerIndex)
		{
			// Returns false rather than throwing when Misdetect has not been allocated.
			return this.Misdetect != null && this.Misdetect[cameraIndex, markerIndex];
		}

		#region Kinect skeleton calibration

		/// <summary>
		/// Skeleton calibration results of one frame, per body.
		/// </summary>
		public class SkeletonCalibrationResultData
		{
			public SkeletonCalibrationResultData()
			{
			}

			/// <summary>
			/// A deep copy: each body is cloned, so editing the clone's joints leaves this result
			/// unchanged.
			/// </summary>
			public SkeletonCalibrationResultData Clone()
			{
				var result = new SkeletonCalibrationResultData();
				foreach (var item in this.Bodies)
					result.Bodies[item.Key] = item.Value.CloneBody();
				return result;
			}

			/// <summary>
			/// Keyed by body id; the body ids themselves are copied as-is by Clone.
			/// </summary>
			public Dictionary<int, SkeletonBodyCalibration> Bodies = new Dictionary<int, SkeletonBodyCalibration>();

			/// <summary>
			/// Calibration results of one body, per joint.
			/// </summary>
			public sealed class SkeletonBodyCalibration
			{
				/// <summary>
				/// Keyed by joint id.
				/// </summary>
				public Dictionary<int, JointCalibration> Joints = new Dictionary<int, JointCalibration>();

				public SkeletonBodyCalibration CloneBody()
				{
					var result = new SkeletonBodyCalibration();
					foreach (System.Collections.Generic.KeyValuePair<int, JointCalibration> item in this.Joints)
						result.Joints[item.Key] = item.Value.CloneJoint();
					return result;
				}

				public sealed class JointCalibration
				{
					public Vector3 Position;
					public bool IsCameraRelative;
					public bool IsReliable;
					public JointTrackingState[] TrackingStates;

					public JointCalibration CloneJoint()
					{
						var result = new JointCalibration();
						result.Position = this.Position;
						result.IsCameraRelative = this.IsCameraRelative;
						result.IsReliable = this.IsReliable;
						// The array is copied, so the clone's tracking states can change
						// independently; Position is a struct and is copied by value.
						result.TrackingStates = (JointTrackingState[])this.TrackingStates.Clone();
						return result;
					}

					/// <summary>
					/// Explicit values fix the stored numbers for each state.
					/// </summary>
					public enum JointTrackingState : int
					{
						NotTracked = 0,
						Inferred = 1,
						Tracked = 2,
						Outlier = 3,
					}
				}
			}
		}

		#endregion
	}
}
