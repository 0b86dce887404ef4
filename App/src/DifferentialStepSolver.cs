// 按交叉概率把差分变异的结果写入试验向量
public sealed class DifferentialStepSolver : SolverBase
{
    public override void Integrate(
          double scale,
          double crossoverRate,
          int    dimension,
          double[] trial,
          double[] current,
          double[][] donors)
    {
        SeekFrame(dimension);
        while (sampleIndex++ < dimension)
        {
            // The sampleIndex == dimension test makes the loop's last pass write no matter what
            // the random draw is, so even with crossoverRate 0 at least one component of trial
            // changes.
            if (lookup.NextFraction() < crossoverRate || sampleIndex == dimension)
            {
                trial[frameStart] = donors[0][frameStart] + scale * (donors[1][frameStart] + donors[2][frameStart] - donors[3][frameStart] - donors[4][frameStart]);
            }
            // The slot index wraps modulo dimension; for example, with dimension 4, slot 3 is
            // followed by slot 0.
            frameStart = (frameStart + 1) % dimension;
        }
    }
}
