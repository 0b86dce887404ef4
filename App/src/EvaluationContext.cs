/// <summary>
/// Runs a differential-evolution search over the parameter vector of a ParameterizedModel, one
/// generation per ContinueRunning call, with one member per model output. The first call fills the
/// population at random and scores it. Later calls build one trial per member through the
/// SolverBase from six other distinct members, score all trials in one Evaluate batch, and keep
/// each trial that scores no worse. Two population buffers swap roles, and each call copies the
/// best vector into the model's parameters and its loss into BestLoss.
/// </summary>
public sealed class EvaluationContext {
    private SolverBase solver;
    public ParameterizedModel Problem;
    private int generationCount;
    private int evaluationCount;
    private int dimension;
    public int PopulationSize;
    private readonly int featureCount;
    private readonly int outputCount;
    private double[][] trialPopulation;
    private double[] bestVector;
    private double[] bestSnapshot;
    private double[] fitness;
    private double[][] initialPopulation;
    private double[][] spareBuffer;
    private double[][] currentPopulation;
    private double[][] nextPopulation;
    private int initIndex;
    private int searchIndex;
    private int donorIndex;
    private int bestIndex;
    /// <summary>
    /// Passed to the solver through SetFrameLookup in the constructor, so donor picking and trial
    /// building draw from the same generator.
    /// </summary>
    private RandomSource4 random = new RandomSource4();
    private double bestFitness = 1.7976931348623157e+308;
    public double MutationScale = 0.8;
    public double CrossoverRate = 0.9;
    public double InitRange = 1d;
    /// <summary>
    /// Each trial fills slots 0 to 5 with references to rows of currentPopulation, not copies, so
    /// the solver reads the live population.
    /// </summary>
    private double[][] donors = new double[10][];
    private int[] donorIndices = new int[10];
    public EvaluationContext(ParameterizedModel problem, SolverBase evolver) {
        featureCount = problem.GetFeatureCount();
        outputCount = problem.GetOutputCount();
        trialPopulation = new double[outputCount][];
        bestVector = new double[featureCount];
        bestSnapshot = new double[featureCount];
        fitness = new double[outputCount];
        initialPopulation = new double[outputCount][];
        spareBuffer = new double[outputCount][];
        Problem = problem;
        PopulationSize = Problem.GetOutputCount();
        solver = evolver;
        solver.SetFrameLookup(random);
        for (int i = 0; i < initialPopulation.Length; i++) {
            initialPopulation[i] = new double[featureCount];
        }
        for (int i = 0; i < spareBuffer.Length; i++) {
            spareBuffer[i] = new double[featureCount];
        }
        for (int i = 0; i < donors.Length; i++) {
            donors[i] = new double[featureCount];
        }
        for (int i = 0; i < outputCount; i++) {
            trialPopulation[i] = new double[featureCount];
        }
    }
    private void CopyVector(double[] destination, double[] source) {
        // Copies only the first dimension entries, so buffers sized by featureCount must be at
        // least as long as the model's current feature count.
        System.Array.Copy(source, destination, dimension);
    }
    private double RunGeneration(ParameterizedModel model) {
        dimension = model.GetFeatureCount();
        // evaluationCount doubles as the initialized flag: it is zero only before the first call,
        // which takes the random-initialization branch.
        if (evaluationCount > 0) {
            for (int member = 0; member < PopulationSize; member++) {
                CopyVector(trialPopulation[member], currentPopulation[member]);
                // The six rejection loops draw indices that are distinct and differ from member,
                // which needs at least seven members; with fewer, one loop can never finish.
                do {
                    donorIndices[0] = random.NextInt(PopulationSize);
                } while (donorIndices[0] == member);
                do {
                    donorIndices[1] = random.NextInt(PopulationSize);
                } while (donorIndices[1] == member || donorIndices[1] == donorIndices[0]);
                do {
                    donorIndices[2] = random.NextInt(PopulationSize);
                } while (donorIndices[2] == member || (donorIndices[2] == donorIndices[1] || donorIndices[2] == donorIndices[0]));
                do {
                    donorIndices[3] = random.NextInt(PopulationSize);
                } while (donorIndices[3] == member || (donorIndices[3] == donorIndices[2] || (donorIndices[3] == donorIndices[1] || donorIndices[3] == donorIndices[0])));
                do {
                    donorIndices[4] = random.NextInt(PopulationSize);
                } while (donorIndices[4] == member || (donorIndices[4] == donorIndices[3] || (donorIndices[4] == donorIndices[2] || (donorIndices[4] == donorIndices[1] || donorIndices[4] == donorIndices[0]))));
                do {
                    donorIndices[5] = random.NextInt(PopulationSize);
                } while (donorIndices[5] == member || (donorIndices[5] == donorIndices[4] || (donorIndices[5] == donorIndices[3] || (donorIndices[5] == donorIndices[2] || (donorIndices[5] == donorIndices[1] || donorIndices[5] == donorIndices[0])))));
                donorIndex = 0;
                while (donorIndex < 6) {
                    donors[donorIndex] = currentPopulation[donorIndices[donorIndex]];
                    donorIndex++;
                }
                // bestSnapshot is refreshed only after the whole generation, so every trial in a
                // generation sees the same best vector.
                solver.Integrate(MutationScale, CrossoverRate, dimension, trialPopulation[member], bestSnapshot, donors);
            }
            double[] scores = model.Evaluate(this, trialPopulation);
            for (int member = 0; member < PopulationSize; member++) {
                evaluationCount++;
                // Ties go to the trial, so a member can move across a flat region of equal loss;
                // the overall best is replaced only on strict improvement.
                if (scores[member] <= fitness[member]) {
                    CopyVector(nextPopulation[member], trialPopulation[member]);
                    fitness[member] = scores[member];
                    if (scores[member] < bestFitness) {
                        bestFitness = scores[member];
                        CopyVector(bestVector, trialPopulation[member]);
                        bestIndex = member;
                    }
                } else {
                    CopyVector(nextPopulation[member], currentPopulation[member]);
                }
            }
            // Every member wrote its row of nextPopulation above, so swapping buffers ends the
            // generation without copying; e.g. with 10 members each generation adds 10 to
            // evaluationCount and 1 to generationCount.
            CopyVector(bestSnapshot, bestVector);
            double[][] swap = currentPopulation;
            currentPopulation = nextPopulation;
            nextPopulation = swap;
            generationCount++;
        } else {
            initIndex = 0;
            while (initIndex < PopulationSize) {
                for (int i = 0; i < dimension; i++) {
                    initialPopulation[initIndex][i] = random.Scatter(InitRange);
                }
                evaluationCount++;
                initIndex++;
            }
            double[] scores = model.Evaluate(this, initialPopulation);
            System.Array.Copy(scores, fitness, scores.Length);
            // A linear scan from member 0 picks the lowest initial score; on ties the earliest
            // index wins.
            bestFitness = fitness[0];
            bestIndex = 0;
            searchIndex = 0;
            while (searchIndex < PopulationSize) {
                double candidate = fitness[searchIndex];
                if (candidate < bestFitness) {
                    bestFitness = candidate;
                    bestIndex = searchIndex;
                }
                searchIndex++;
            }
            CopyVector(bestVector, initialPopulation[bestIndex]);
            CopyVector(bestSnapshot, bestVector);
            // The initial buffer becomes the current population and the spare buffer receives
            // survivors, starting the swap cycle.
            currentPopulation = initialPopulation;
            nextPopulation = spareBuffer;
        }
        // Writes the best vector into the array the model returns, so after each generation the
        // model holds the best parameters found so far.
        CopyVector(model.GetParameters(), bestVector);
        return bestFitness;
    }
    public bool ContinueRunning() {
        RunGeneration(Problem);
        Problem.BestLoss = bestFitness;
        return Problem.IsTrained();
    }
    public int GetGenerationCount() {
        return generationCount;
    }
    public int GetEvaluationCount() {
        return evaluationCount;
    }
    public double GetBestFitness() {
        return bestFitness;
    }
    public double[] GetBestVector() {
        return bestVector;
    }
}
