/*
 * Levels cameras against a detected floor plane. Execute clears floorPlane and posts the abstract
 * RunPlaneStep. DetectFloorPlane stores a voted plane and a floor offset, and NotifyHandlers
 * passes them to AlignCamerasToPlane before the base notification. Alignment rotates and shifts
 * the listed cameras, valid first calibration markers and camera-relative skeleton joints so the
 * plane becomes horizontal, then redraws the scene. CaptureBackgroundTexture turns a camera's
 * background image into per-pixel camera-space data.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.MotionCapture.Calibration;
using velveMex;
using evveTix.Optics;

internal abstract class CalibrationTask : ObservableBase
{
	protected readonly MotionCaptureSession Context;

	protected readonly int[] cameraIndices;

	protected double floorOffset;

	protected zalleLixMath.Plane? floorPlane;

	protected abstract void RunPlaneStep();

	protected CalibrationTask(MotionCaptureSession session, int[] cameras)
	{
		Context = session;
		cameraIndices = cameras;
	}

	/// <summary>
	/// Reads the model of the first listed camera, so cameraIndices must not be empty.
	/// </summary>
	protected double ComputeDefaultFloorY()
	{
		return DepthSensorsSpecifity.GetFloorYCorrectionMeters(DepthSensorsSpecifity.GetSpecModel(Context.Project.GetCameras()[cameraIndices[0]].ModelName));
	}

	public override double ComputeValue()
	{
		return 10.0;
	}

	public override void Execute()
	{
		// Cleared so that a run which stores no plane makes NotifyHandlers only redraw.
		floorPlane = null;
		Post(RunPlaneStep);
	}

	protected override void NotifyHandlers()
	{
		AlignCamerasToPlane(floorPlane, Context, cameraIndices, floorOffset);
		base.NotifyHandlers();
	}

	public static void AlignSingleCamera(zalleLixMath.Plane? a, MotionCaptureSession c, double e)
	{
		// new int[1] holds a single zero, so only camera 0 moves.
		AlignCamerasToPlane(a, c, new int[1], e);
	}

	public static void AlignCamerasToPlane(zalleLixMath.Plane? a, MotionCaptureSession c, int[] e, double h)
	{
		// Needs a plane whose B is not near zero, because the plane is solved for y by dividing by
		// B; otherwise only the redraw happens.
		if (a.HasValue && Math.Abs(a.Value.B) > 1E-06)
		{
			double num = 0.0 - a.Value.A / a.Value.B;
			double num2 = 0.0 - a.Value.C / a.Value.B;
			double num3 = 0.0 - a.Value.D / a.Value.B;
			num3 += h;
			// (A/B, 1, C/B) is the plane normal with a positive Y, so the tilt is at most 90
			// degrees and Asin of the cross-product length recovers it.
			Vector3 vector = new Vector3((float)(0.0 - num), 1f, (float)(0.0 - num2));
			vector.Normalize();
			Vector3 vector2 = Vector3.Cross(Vector3.UnitY, vector);
			float num4 = 0f - (float)Math.Asin(vector2.Length());
			vector2.Normalize();
			Quaternion quaternion = Quaternion.RotationAxis(vector2, num4);
			Matrix3x3 matrix3x = Matrix3x3.RotationQuaternion(quaternion);
			// Example: plane y = 0.5 (A=0, B=1, C=0, D=-0.5) gives num3 = 0.5 + h, no tilt and
			// num5 = -(0.5 + h), so a floor point ends at y = -h.
			float num5 = 0f - (float)(Math.Cos(num4) * num3);
			int[] array = e;
			foreach (int num6 in array)
			{
				Camera camera = c.Project.GetCameras()[num6];
				Vector3 vector3 = Vector3.Transform(camera.Position, matrix3x);
				vector3.Y += num5;
				camera.Position = vector3;
				camera.Rotation = quaternion * camera.Rotation;
				camera.Rotation.Normalize();
			}
			if (c.Project.GetCalibrationFrames() != null)
			{
				foreach (CalibrationFrame item in c.Project.GetCalibrationFrames())
				{
					if (item.MarkerPosition3DValid[0])
					{
						item.MarkerPosition3D[0] = Vector3.Transform(item.MarkerPosition3D[0], matrix3x);
						item.MarkerPosition3D[0].Y += num5;
					}
					if (item.KinectSkeletonCalibrationResult != null)
					{
						foreach (KeyValuePair<int, CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration> body in item.KinectSkeletonCalibrationResult.Bodies)
						{
							foreach (KeyValuePair<int, CalibrationFrame.SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration> item2 in body.Value.Joints)
							{
								if (item2.Value.IsCameraRelative)
								{
									item2.Value.Position = Vector3.Transform(item2.Value.Position, matrix3x);
									item2.Value.Position.Y += num5;
								}
							}
						}
					}
				}
			}
			c.Scene.NotifyStateChanged();
		}
		c.Scene.DrawAndPresent();
	}

	protected Vector4[] CaptureBackgroundTexture(int a)
	{
		Camera camera = Context.Project.GetCameras()[a];
		TextureBuffer background = Context.Scene.PrimaryBackground[a];
		int num = background.GetWidth();
		int num2 = background.GetHeight();
		Vector4[] array = new Vector4[num * num2];
		using (CameraSpaceEffect effect = new CameraSpaceEffect(Context.Scene.Content, num, num2))
		{
			effect.UpdateDepthTable(Context.Scene.GetDepthToCameraSpaceTable(a));
			effect.RenderCamera((Texture2D)background, camera);
			effect.GetTarget().GetData(array);
		}
		return array;
	}

	protected void DetectFloorPlane(HoughTransformForPlaneDetection a, zalleLixMath.Vector3d[] c, double? e)
	{
		// With 1000 points or fewer nothing is stored, and floorPlane keeps its value, which is
		// null after Execute.
		if (c.Length > 1000)
		{
			a.Vote(c, c.Length, 1);
			floorPlane = a.BestPlane;
			floorOffset = e ?? ComputeDefaultFloorY();
		}
	}
}
