/*
 * Evaluates a population of candidate poses. Update first unpacks, in parallel, each member's
 * block of samples from the root buffer into its own reusable PoseStore. It then clears the cost
 * array and passes both to the timeline's Evaluate, which requires the timeline to be an
 * ActionTarget.
 */
using System;
using System.Threading.Tasks;
using evveTix.CharacterAnimation;
using SharpDX;

public sealed class PoseEvaluator : ModifierBase
{
	private PoseStore[] baseRecordsForEval;
	private double[] fxAll;

	public PoseEvaluator(IArrayBuffer<Quaternion> pop, DisposableBase newOpt, int popSize, Action cyclic)
	{
		SetCompleted(cyclic);

		GenerationSize = popSize;

		SetRoot(pop);
		SetTimeline(newOpt);


		baseRecordsForEval = new PoseStore[GenerationSize];

		for(int i = 0; i < GenerationSize; i++)
		{
			baseRecordsForEval[i] = new PoseStore();

			// Holds one rotation fewer than SampleCount, because the last sample of each block
			// carries the translation.
			baseRecordsForEval[i].KeyPose1 = new Pose3D(pop.SampleCount() - 1);
		}

		fxAll = new double[GenerationSize];
	}

	public override void Update()
	{
		DuplicateBodyForEval();
		Array.Clear(fxAll, 0, fxAll.Length);
		((ActionTarget)GetTimeline()).Evaluate(baseRecordsForEval, fxAll);
	}


	void DuplicateBodyForEval()
	{
		Parallel.For(0, GenerationSize, Paralell);
	}

	private void CopyPopulationOfBases(int iBase)
	{
		Quaternion[] baseRotations = ((IArrayBuffer<Quaternion>)GetRoot()).GetAll();
		// Each member takes SampleCount entries. With SampleCount 20, member 3 reads rotations 60
		// to 78 and takes its translation from X, Y and Z of entry 79. Each parallel iteration
		// writes only to its own store.
		int index = iBase * GetRoot().SampleCount();
		Array.Copy(baseRotations, index, baseRecordsForEval[iBase].KeyPose1.Rotations, 0, GetRoot().SampleCount() - 1);

		index += (GetRoot().SampleCount() - 1);
		baseRecordsForEval[iBase].KeyPose1.Translation.X = baseRotations[index].X;
		baseRecordsForEval[iBase].KeyPose1.Translation.Y = baseRotations[index].Y;
		baseRecordsForEval[iBase].KeyPose1.Translation.Z = baseRotations[index].Z;
	}

	private void Paralell(int iBase)
	{
		CopyPopulationOfBases(iBase);
	}
}
