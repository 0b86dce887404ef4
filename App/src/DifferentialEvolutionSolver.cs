/*
 * Minimizes an objective's error by differential evolution, advancing a step per call to Optimize.
 * The first call after construction or Reset, when Evaluations is zero, fills a random population
 * and records its lowest-error member. Each later call runs GenerationsPerCall generations. In a
 * generation every member gets a trial vector that Strategy builds from six other members and the
 * previous generation's best vector, and the trial replaces the member only if its error is no
 * worse. Two preallocated population buffers swap roles after each generation, and BestSolution,
 * BestFitness and the objective's parameter array carry the result out.
 */
using System;

/// <summary>
/// 差分進化法による最適化器。
/// </summary>
public sealed class DifferentialEvolutionSolver
{
	public long Tag;
	public SolverBase Strategy;
	public ObjectiveFunction Objective;
	public int Generation;
	public int Evaluations;
	public int Dimension;
	public int PopulationSize;
	/// <summary>
	/// Rows of whichever buffer holds the current generation; _nextPopulation receives the
	/// survivors, and the two references are swapped at the end of each generation.
	/// </summary>
	private double[][] _population;
	private double[][] _nextPopulation;
	private int _index;
	private int _scanIndex;
	private int _donorIndex;
	private int _bestIndex;
	public RandomSource4 Random=new RandomSource4();
	public double BestFitness=Double.MaxValue;
	public double DifferentialWeight=0.8;
	public double CrossoverProbability=0.9;
	public double InitialValueRange=1.0;
	public int GenerationsPerCall=1;
	/// <summary>
	/// Vectors have 17 slots and the population buffers 1500 rows, so Dimension must stay at or
	/// below 17 and PopulationSize at or below 1500.
	/// </summary>
	private double[] _trial=new double[17];
	public double[] BestSolution=new double[17];
	/// <summary>
	/// Snapshot of BestSolution refreshed only after a whole generation, so every trial in one
	/// generation is built from the same best vector even when BestSolution improves partway
	/// through.
	/// </summary>
	private double[] _bestCopy=new double[17];
	private double[] _fitness=new double[1500];
	private double[][] _firstBuffer=new double[1500][];
	private double[][] _secondBuffer=new double[1500][];
	private double[][] _donors=new double[10][];
	private int[] _donorIndices=new int[10];
	public DifferentialEvolutionSolver(ObjectiveFunction 目的関数,SolverBase 戦略)
	{
		this.Objective=目的関数;
		// Ten members per parameter, e.g. 3 parameters give 30 members; at least seven members are
		// needed, or the distinct-donor draws in Optimize can never finish.
		this.PopulationSize=this.Objective.GetParameterCount()*10;
		this.Strategy=戦略;
		this.Strategy.SetFrameLookup(this.Random);
		for(int o=0; o<this._firstBuffer.Length; o++)
		{
			this._firstBuffer[o]=new double[17];
		}
		for(int p=0; p<this._secondBuffer.Length; p++)
		{
			this._secondBuffer[p]=new double[17];
		}
		for(int q=0; q<this._donors.Length; q++)
		{
			this._donors[q]=new double[17];
		}
	}

	public void Reset()
	{
		// Zeroing Evaluations makes the next Optimize call build a new random population instead
		// of continuing the old one.
		this.Generation=0;
		this.Evaluations=0;
		this.BestFitness=Double.MaxValue;
		for(int q=0; q<17; q++)
		{
			this._bestCopy[q]=this._trial[q]=this.BestSolution[q]=0;
		}
		for(int r=0; r<this._fitness.Length; r++)
		{
			this._fitness[r]=0;
		}
	}
	private void CopyVector(double[] a,double[] c)
	{
		for(int o=0; o<this.Dimension; o++)
		{
			a[o]=c[o];
		}
	}
	public double Optimize(ObjectiveFunction 評価)
	{
		// Dimension is read from the objective passed to this call, while PopulationSize was fixed
		// from the constructor's objective.
		this.Dimension=評価.GetParameterCount();
		double t;
		if(this.Evaluations>0)
		{
			int mc=this.GenerationsPerCall;
			while(mc-->0)
			{
				for(int i=0; i<this.PopulationSize; i++)
				{
					// The trial starts as a copy of member i, so any element Strategy leaves
					// unchanged keeps the member's value.
					this.CopyVector(this._trial,this._population[i]);
					// The six draws below each redraw on a collision, giving six indices that
					// differ from i and from each other.
					do
					{
						this._donorIndices[0]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[0]==i);
					do
					{
						this._donorIndices[1]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[1]==i||this._donorIndices[1]==this._donorIndices[0]);
					do
					{
						this._donorIndices[2]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[2]==i||this._donorIndices[2]==this._donorIndices[1]||this._donorIndices[2]==this._donorIndices[0]);
					do
					{
						this._donorIndices[3]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[3]==i||this._donorIndices[3]==this._donorIndices[2]||this._donorIndices[3]==this._donorIndices[1]||this._donorIndices[3]==this._donorIndices[0]);
					do
					{
						this._donorIndices[4]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[4]==i||this._donorIndices[4]==this._donorIndices[3]||this._donorIndices[4]==this._donorIndices[2]||this._donorIndices[4]==this._donorIndices[1]||this._donorIndices[4]==this._donorIndices[0]);
					do
					{
						this._donorIndices[5]=this.Random.NextInt(this.PopulationSize);
					}
					while(this._donorIndices[5]==i||this._donorIndices[5]==this._donorIndices[4]||this._donorIndices[5]==this._donorIndices[3]||this._donorIndices[5]==this._donorIndices[2]||this._donorIndices[5]==this._donorIndices[1]||this._donorIndices[5]==this._donorIndices[0]);
					for(this._donorIndex=0; this._donorIndex<6; this._donorIndex++)
					{
						// Stores references to the population rows, not copies of them.
						this._donors[this._donorIndex]=this._population[this._donorIndices[this._donorIndex]];
					}
					this.Strategy.Integrate(this.DifferentialWeight,this.CrossoverProbability,this.Dimension,this._trial,this._bestCopy,this._donors);
					t=評価.ComputeError(this._trial);
					this.Evaluations++;
					// Ties are accepted, so a trial whose error equals the member's stored error
					// still replaces it.
					if(t<=this._fitness[i])
					{
						this.CopyVector(this._nextPopulation[i],this._trial);
						this._fitness[i]=t;
						if(t<this.BestFitness)
						{
							this.BestFitness=t;
							this.CopyVector(this.BestSolution,this._trial);
							this._bestIndex=i;
						}
					}
					else
					{
						// A rejected trial leaves the member itself in the next buffer, so every
						// row of that buffer is written before the swap.
						this.CopyVector(this._nextPopulation[i],this._population[i]);
					}
				}
				this.CopyVector(this._bestCopy,this.BestSolution);
				double[][] 入替=this._population;
				this._population=this._nextPopulation;
				this._nextPopulation=入替;
				this.Generation++;
			}
		}
		else
		{
			for(this._index=0; this._index<this.PopulationSize; this._index++)
			{
				double[] x=this._firstBuffer[this._index];
				for(int j=0; j<this.Dimension; j++)
				{
					// Each element of an initial vector comes from Scatter over InitialValueRange.
					x[j]=this.Random.Scatter(this.InitialValueRange);
				}
				this._fitness[this._index]=評価.ComputeError(x);
				this.Evaluations++;
			}
			// Linear scan for the lowest error; on equal errors the earliest member wins.
			this.BestFitness=this._fitness[0];
			this._bestIndex=0;
			for(this._scanIndex=0; this._scanIndex<this.PopulationSize; this._scanIndex++)
			{
				double o=this._fitness[this._scanIndex];
				if(o<this.BestFitness)
				{
					this.BestFitness=o;
					this._bestIndex=this._scanIndex;
				}
			}
			this.CopyVector(this.BestSolution,this._firstBuffer[this._bestIndex]);
			this.CopyVector(this._bestCopy,this.BestSolution);
			// From here on _population and _nextPopulation alternate between the two fixed
			// buffers.
			this._population=this._firstBuffer;
			this._nextPopulation=this._secondBuffer;
		}
		// Every call writes the current best vector into the array the objective returns from GetParameters.
		this.CopyVector(評価.GetParameters(),this.BestSolution);
		return this.BestFitness;
	}
	public bool OptimizeAndReport()
	{
		this.Optimize(this.Objective);
		// Publishes the best error to the objective before asking it whether the result counts as
		// valid.
		this.Objective.BestError=this.BestFitness;
		return this.Objective.IsValid();
	}
	public int GetGeneration()
	{
		return this.Generation;
	}
	public int GetEvaluations()
	{
		return this.Evaluations;
	}
	public double GetBestFitness()
	{
		return this.BestFitness;
	}
	public double[] GetBestSolution()
	{
		return this.BestSolution;
	}
	/// <summary>
	/// Copies the first c entries of a into the trial buffer; c must not exceed 17.
	/// </summary>
	public void LoadTrialVector(double[] a,int c)
	{
		for(int o=0; o<c; o++)
		{
			this._trial[o]=a[o];
		}
	}
}
