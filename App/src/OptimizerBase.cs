/*
 * Runs a differential-evolution style search over a population stored row by row in flat arrays,
 * each row RemainingGenerations values long. LoadNextJob takes the trial buffer from the first
 * job's root when it provides doubles, else uses a local array, then fills rows randomly. The
 * first StepGeneration only records fitness and the best row. Later ones mutate, evaluate and keep
 * trials that are no worse. FinishGeneration copies the best row into every trial row.
 */
using System;

public sealed class OptimizerBase : BatchScheduler
{
	private double _bestFitness;

	private int _bestIndex;

	private IFloatBufferProvider _floatBuffer;

	private DisposableBase _evaluator;

	private IDoubleArrayProvider _valueProvider;

	private double[] _positions;

	private double[] _fitness;

	private double[] _trialFitness;

	private double[] _bestPosition;

	private double[] _localTrial;

	private double[] _scratch;

	private double[] _trial;

	public OptimizerBase(int populationSize, int count)
		: base(populationSize, count)
	{
		// Rows have a fixed capacity of 39 values per member, while indexing uses stride
		// RemainingGenerations.
		_positions = new double[populationSize * 39];
		_fitness = new double[populationSize];
		_trialFitness = new double[populationSize];
		_bestPosition = new double[39];
		_localTrial = new double[populationSize * 39];
		_scratch = new double[populationSize * 39];
	}

	public override GenerationCounter CreateBatch(int size, int count)
	{
		return new GeneticSettings(size, count);
	}

	protected override void LoadNextJob()
	{
		base.LoadNextJob();
		_floatBuffer = GetFirst().GetRoot() as IFloatBufferProvider;
		_valueProvider = GetFirst().GetRoot() as IDoubleArrayProvider;
		_evaluator = GetFirst().GetTimeline();
		if (_valueProvider != null)
		{
			_trial = _valueProvider.GetDoubleValues();
		}
		else
		{
			_trial = _localTrial;
		}
		InitializePopulation();
	}

	private void InitializePopulation()
	{
		// Reset so the first generation's FindBest replaces it; if no fitness is below
		// double.MaxValue, FindBest returns 0 and _bestPosition keeps its old contents.
		_bestFitness = double.MaxValue;
		for (int i = 0; i < GenerationSize; i++)
		{
			for (int j = 0; j < RemainingGenerations; j++)
			{
				_positions[i * RemainingGenerations + j] = Clock.NextFraction();
				_trial[i * RemainingGenerations + j] = _positions[i * RemainingGenerations + j];
			}
		}
		GenerationsDone = 0;
	}

	private void Evaluate()
	{
		GetFirst().Refresh();
		// Cleared first so entries the evaluator does not write read as zero.
		Array.Clear(_trialFitness, 0, _trialFitness.Length);
		_evaluator.ApplyValues(_trialFitness);
	}

	protected override void StepGeneration()
	{
		if (GenerationsDone > 0)
		{
			Mutate();
			Evaluate();
			Select();
		}
		else
		{
			Evaluate();
			Array.Copy(_trialFitness, 0, _fitness, 0, GenerationSize);
			_bestIndex = FindBest();
		}
		GenerationsDone++;
	}

	public override void FinishGeneration()
	{
		for (int i = 0; i < GenerationSize; i++)
		{
			for (int j = 0; j < RemainingGenerations; j++)
			{
				_trial[i * RemainingGenerations + j] = _bestPosition[j];
			}
		}
		GetFirst().Refresh();
	}

	private void Mutate()
	{
		ApplyDifferentialMutation();
	}

	private void Select()
	{
		for (int i = 0; i < GenerationSize; i++)
		{
			int num = RemainingGenerations * i;
			// Greedy selection: a trial replaces its parent on equal or lower fitness, and a NaN
			// trial fitness fails the test and is rejected.
			if (!(_trialFitness[i] <= _fitness[i]))
			{
				continue;
			}
			for (int j = 0; j < RemainingGenerations; j++)
			{
				_positions[num + j] = _trial[num + j];
			}
			_fitness[i] = _trialFitness[i];
			if (_trialFitness[i] < _bestFitness)
			{
				_bestFitness = _trialFitness[i];
				_bestIndex = i;
				Array.Copy(_positions, num, _bestPosition, 0, RemainingGenerations);
			}
		}
	}

	private int FindBest()
	{
		int result = 0;
		for (int i = 0; i < GenerationSize; i++)
		{
			if (_fitness[i] < _bestFitness)
			{
				_bestFitness = _fitness[i];
				result = i;
				Array.Copy(_positions, i * RemainingGenerations, _bestPosition, 0, RemainingGenerations);
			}
		}
		return result;
	}

	public void ApplyDifferentialMutation()
	{
		GeneticSettings settings = (GeneticSettings)(object)ActiveBatch;
		for (int i = 0; i < GenerationSize; i++)
		{
			int step = 0;
			int offset = RemainingGenerations * i;
			int first;
			// Picking two distinct partners other than i needs at least three members, or these
			// loops never end.
			do
			{
				first = Clock.NextInt(GenerationSize);
			}
			while (first == i);
			int second;
			do
			{
				second = Clock.NextInt(GenerationSize);
			}
			while (second == i || second == first);
			int firstOffset = RemainingGenerations * first;
			int secondOffset = RemainingGenerations * second;
			int index = Clock.NextInt(RemainingGenerations);
			while (step++ < RemainingGenerations)
			{
				// The last step always mutates, so every trial gets at least one mutated
				// coordinate; with 3 values and start index 2 the order is 2, 0, 1 and index 1 is
				// forced.
				if (Clock.NextFraction() < settings.GetMutationRate() || step == RemainingGenerations)
				{
					_trial[offset + index] = _bestPosition[index] + settings.GetCrossoverRate() * (_positions[firstOffset + index] - _positions[secondOffset + index]);
				}
				else
				{
					_trial[offset + index] = _positions[offset + index];
				}
				index = (index + 1) % RemainingGenerations;
			}
		}
	}
}
