using System;
using System.Numerics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// ChainSolver: fits a bone chain rigidly onto tracked target points.
    /// </summary>
    public class IkChainFitTests
    {
        private static Bone[] Chain()
        {
            var positions = new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 2, 0.5f), new Vector3(1, 2, 0) };
            var bones = new Bone[positions.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = new Bone(i, (BoneId)i, i > 0 ? bones[i - 1] : null, null) { Position = positions[i] };
                bones[i].SetRotation(Quaternion.Identity);
            }
            return bones;
        }

        [Fact]
        public void ChainLandsOnTargetsMovedByARotationAndAShift()
        {
            Bone[] bones = Chain();
            Quaternion turn = Quaternion.CreateFromYawPitchRoll(0.1f, 0f, 0f);
            var shift = new Vector3(0.5f, 0.2f, -1f);
            var solver = new ChainSolver();
            solver.Initialize(bones, null);
            foreach (Bone bone in bones)
                solver.SetTarget(bone.GetId(), Vector3.Transform(bone.Position, turn) + shift);

            solver.Solve();

            ChainSolver.ChainNode[] nodes = solver.GetNodes();
            for (int i = 0; i < nodes.Length; i++)
            {
                Vector3 expected = Vector3.Transform(bones[i].Position, turn) + shift;
                Assert.True((nodes[i].GetSolvedPosition().Value - expected).Length() < 0.01f, $"node {i}: {nodes[i].GetSolvedPosition()} vs {expected}");
            }
            Assert.True(Math.Abs(Quaternion.Dot(turn, nodes[0].GetSolvedRotation().Value)) > 0.999f);
        }

        [Fact]
        public void SolvingWithoutAnyTargetIsRefused()
        {
            var solver = new ChainSolver();
            solver.Initialize(Chain(), null);
            Assert.Throws<InvalidOperationException>(() => solver.Solve());
        }

        // The simplex optimizer under the chain fit: when neither the reflected nor the contracted
        // point is better than the worst vertex, the simplex shrinks towards the best one.
        [Fact]
        public void FailedContractionShrinksTheWorstVertexTowardsTheBest()
        {
            var optimizer = new SimplexOptimizer(new BumpCost(), 10);
            optimizer.Initialize(new[] { new DoubleVector2(new[] { 0.0 }), new DoubleVector2(new[] { 1.0 }) });

            optimizer.PerformStep();

            Assert.Equal(SimplexOptimizer.SimplexStepKind.Shrink, optimizer.GetLastStep());
            Assert.Equal(0.5, optimizer.GetVertices()[1][0], 9);
        }

        // |x|, with a bump of 2 between 0.25 and 0.75.
        private sealed class BumpCost : VectorStateBase
        {
            public override int ValueCount() => 1;

            public override double Evaluate(double[] parameters) => parameters[0] >= 0.25 && parameters[0] <= 0.75 ? 2 : Math.Abs(parameters[0]);
        }
    }
}
