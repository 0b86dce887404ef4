/*
 * Updates the first size entries of eulerPose in place. Each entry moves toward poseArray[0] by
 * the cutoff fraction and gains beta times the difference between poseArray[1] and poseArray[2].
 */
using System.Windows;

	public sealed class PositionUpdater: SolverBase
	{
        public override void Integrate(double beta, double cutoff, int size, double[] eulerPose, double[] resultPose, double[] [] poseArray)
        {
			frameStart = 0;

			for (; frameStart < size; frameStart++)
			{
				eulerPose [frameStart] = eulerPose [frameStart] + cutoff * (poseArray [0] [frameStart] - eulerPose [frameStart]) + beta * (poseArray [1] [frameStart] - poseArray [2] [frameStart]);
				continue;
			}
		}
	}
