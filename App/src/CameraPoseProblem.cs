/*
 * Sets up a character pose solve in which the positions of the third and later cameras can also be
 * adjusted. ApplyOptions must run first, because it is the only place in this class that fills the
 * camera list and creates the Solver, and GetFeatureCount and FillSample both read them.
 * FillSample reads the camera offsets from the variable vector starting at index
 * Solver.GetConstraintCount(), three per camera, which matches the extra features counted by
 * GetFeatureCount.
 */
using System.Collections.Generic;
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class CameraPoseProblem : PoseSolverBase
{
	protected List<evveTix.Optics.Camera> cameras;

	/// <summary>
	/// Scales each offset variable into a position shift along its axis: a variable of 0.5 on X
	/// moves the camera by 0.05.
	/// </summary>
	private Vector3 translationLimit = new Vector3(.1f, .1f, .1f);

	public CameraPoseProblem()
	{
	}

	public override int GetMaxIterations()
	{
		return 200;
	}

	public override int GetOutputCount()
	{
		// Ten outputs per feature, so 15 features give 150 outputs.
		return GetFeatureCount() * 10;
	}

	public override int GetFeatureCount()
	{
		// Joint constraints plus three offsets per camera after the first two; with 4 cameras that is
		// constraints + 6.
		return Solver.GetConstraintCount() + (cameras.Count > 2 ? 3 * (cameras.Count - 2) : 0);
	}

	protected override void ApplyOptions(CharacterViewport message)
	{
		message.CostFunctionOptions.SetOptimizeCameras(true);

		// A new list each time, so later changes to which cameras message.Cameras holds do not
		// alter this list.
		cameras = new List<evveTix.Optics.Camera>();

		for (int i = 0; i < message.Cameras.Count; i++)
		{
			cameras.Add(message.Cameras[i].Clone());
		}

		Character3D m = setup.CreateBody3D();
		Solver = new CharacterPoseApplier(m, setup.GetBodyModel(), 0.01f, 0.01f, 0.01f);

		Solver.AddJointConstraint(m.Root, 5f, 5f, 5f, message.JointLimitsType);
		Solver.AddJointConstraint(m.LShoulder, 5f, 5f, 5f, message.JointLimitsType);

		Solver.AddJointConstraint(m.RShoulder, 5f, 5f, 5f, message.JointLimitsType);
		Solver.AddJointConstraint(m.LForearm, 0f, 5f, 0f, message.JointLimitsType);
		Solver.AddJointConstraint(m.RForearm, 0f, 5f, 0f, message.JointLimitsType);

		Solver.AddJointConstraint(m.LThigh, 5f, 5f, 5f, message.JointLimitsType);
		Solver.AddJointConstraint(m.RThigh, 5f, 5f, 5f, message.JointLimitsType);

		Solver.AddJointConstraint(m.LShin, 5f, 0f, 0f, message.JointLimitsType);
		Solver.AddJointConstraint(m.RShin, 5f, 0f, 0f, message.JointLimitsType);
	}


	public override void FillSample(double[] variables, PoseStore message)
	{
		base.FillSample(variables, message);

		// With zero or one camera, message.Cameras is left as the base call set it; with exactly
		// two, both are added unchanged.
		if (cameras.Count > 1)
		{
			var varIndex = Solver.GetConstraintCount();

			message.Cameras = new List<evveTix.Optics.Camera>();
			for (int i = 0; i < cameras.Count; i++)
			{
				message.Cameras.Add(cameras[i].Clone());

				// The first two cameras stay fixed, and only later cameras use variables, in
				// camera order, X then Y then Z.
				if (i > 1)
				{
					var altitude = cameras[i].Altitude;
					var azimuth = cameras[i].Azimuth;

					// Position is read from the stored camera on every call, so offsets are not
					// cumulative across samples.
					var position = cameras[i].Position;

					position.X += (float)variables[varIndex] * translationLimit.X;
					varIndex++;

					position.Y += (float)variables[varIndex] * translationLimit.Y;
					varIndex++;

					position.Z += (float)variables[varIndex] * translationLimit.Z;
					varIndex++;

					// Only the position changes; the altitude and azimuth are taken from the
					// stored camera.
					message.Cameras[i].Set(position, altitude, azimuth);
				}
			}
		}
	}

	protected override double EvaluateCost(double[] variables)
	{
		return 0;
	}
}
