using System;
using evveTix.Optimization;

public static class PoseSolver2
{

    /// <summary>
    /// Aligns the box by a bounded least-squares fit of its two basis vectors.
    /// </summary>
    public static Tensor3 ComputeAlignedBox( Tensor3 before, Matrix2 after )
    {

        var beforeQv = before.GetPrimaryBasis();
        var beforeTv = before.GetSecondaryBasis();

        // The six parameters are the primary basis xyz followed by the secondary basis xyz; every
        // solver and cost function here reads them in this order.
        var initial_guess = new double[6] { beforeQv.GetX(), beforeQv.GetY(), beforeQv.GetZ(), beforeTv.GetX(), beforeTv.GetY(), beforeTv.GetZ() };


        var g = new ScanOptionsAdapter();

        var report = new LeastSquaresSolver.Report();

        // Each component is bounded to [-1, 1], which is the range of a unit vector's components.
        g.GetOptions().UpperBounds = new double[6] { 1d, 1d, 1d, 1d, 1d, 1d };

        g.GetOptions().LowerBounds = new double[6] { -1d, -1d, -1d, -1d, -1d, -1d };

        // The residual count equals the primary count of the target matrix, and FillResiduals
        // writes exactly that many entries.
        LeastSquaresSolver.Create( 6, after.GetPrimaryCount(), initial_guess, 1e-3, g.GetOptions() );

        // The stop conditions set only an iteration cap of 10000, so it is the limit that always
        // applies.
        LeastSquaresSolver.SetStopConditions( g.GetOptions(), 0, 0, 0, 10000 );

        LeastSquaresSolver.Optimize( g, new BufferCallback( FillResiduals ), null, after );


        LeastSquaresSolver.GetResults( g.GetOptions(), ref initial_guess, report );


        var Q = new Vector32( initial_guess[0], initial_guess[1], initial_guess[2] );
        var T = new Vector32( initial_guess[3], initial_guess[4], initial_guess[5] );


        // The box is rebuilt from the raw solved vectors; unlike the cost functions, this step
        // does not normalise them.
        var g_boy = BoneConstraintBuilder.BuildJacobian( Q, T );


        var ret = new Tensor3( MatrixConverter2.LeastSquaresFit( after.GetMatrix(), g_boy.GetMatrix() ) );

        return ret;

    } // ComputeAlignedBox ()


    public static void FillResiduals( double[] a, double[] b, object ud )
    {

        var after = (Matrix2)ud;

        var dQ = new Vector32( a[0], a[1], a[2] );
        var dT = new Vector32( a[3], a[4], a[5] );

        // Normalising makes the cost depend only on direction, so scaled copies of a vector give
        // the same residual; a zero vector has no direction.
        dQ.Normalize();
        dT.Normalize();

        var xf = BoneConstraintBuilder.BuildJacobian( dQ, dT );

        var delta_srt4 = MatrixConverter2.LeastSquaresFit( after.GetMatrix(), xf.GetMatrix() );

        // The residual is the target matrix applied to its best-fit coefficients for the candidate
        // Jacobian.
        var apu = new Matrix3( after.GetMatrix() ) * new ColumnVector( delta_srt4 );


        for( int i = 0; i < after.GetPrimaryCount(); ++i )
            b[i] = apu[i];

    } // FillResiduals


    public static Tensor3 SolveBoxLocal( Tensor3 before, Matrix2 after, int n )
    {

        var beforeQv = before.GetPrimaryBasis();
        var beforeTv = before.GetSecondaryBasis();

        var initial_guess = new double[6] { beforeQv.GetX(), beforeQv.GetY(), beforeQv.GetZ(), beforeTv.GetX(), beforeTv.GetY(), beforeTv.GetZ() };


        var cost = new CostFunction( after );

        var optimizer = new SimplexOptimizer2( cost, n );

        optimizer.Minimize( (DoubleVector)initial_guess );


        // The solution is read from the cost object, not from the optimizer.
        initial_guess = cost.GetSolution();


        var Q = new Vector32( initial_guess[0], initial_guess[1], initial_guess[2] );
        var T = new Vector32( initial_guess[3], initial_guess[4], initial_guess[5] );


        var g_boy = BoneConstraintBuilder.BuildJacobian( Q, T );


        var ret = new Tensor3( MatrixConverter2.LeastSquaresFit( after.GetMatrix(), g_boy.GetMatrix() ) );

        return ret;

    } // SolveBoxLocal


    public static Tensor3 SolveBoxIterative( Tensor3 before, Matrix2 after, int n, int batch )
    {

        var beforeQv = before.GetPrimaryBasis();
        var beforeTv = before.GetSecondaryBasis();

        var initial_guess = new double[6] { beforeQv.GetX(), beforeQv.GetY(), beforeQv.GetZ(), beforeTv.GetX(), beforeTv.GetY(), beforeTv.GetZ() };


        // The sampled cost keeps the starting guess as its base point; each candidate direction is
        // added to it.
        var cost = new SampledCostFunction( after, initial_guess, batch );

        var search = new EvaluationContext( cost, new DifferentialMutator() );

        // A step size of 0.1 bounds each move relative to the bounded unit-scale parameters.
        search.StepSize = 0.1d;


        // The search runs exactly n steps, with no convergence check.
        for( int i = 0; i < n; ++i )
            search.Step();


        var offsets = cost.GetParameters();

        for( int i = 0; i < 6; ++i )
            initial_guess[i] += offsets[i];


        var Q = new Vector32( initial_guess[0], initial_guess[1], initial_guess[2] );
        var T = new Vector32( initial_guess[3], initial_guess[4], initial_guess[5] );


        var g_boy = BoneConstraintBuilder.BuildJacobian( Q, T );


        var ret = new Tensor3( MatrixConverter2.LeastSquaresFit( after.GetMatrix(), g_boy.GetMatrix() ) );

        return ret;

    } // SolveBoxIterative

    #region Internal Classes

    private sealed class CostFunction : ObjectiveFunction
    {

        Matrix2 immutableModel;
        public CostFunction( Matrix2 c ) : base( 6 ) => immutableModel = c;

        [global::System.Runtime.CompilerServices.SpecialName]
        public override int GetDimensions() => 6;

        [global::System.Runtime.CompilerServices.SpecialName]
        public override bool IsConstrained() => false;

        public override double Evaluate( double[] xx )
        {

            var dQ = new Vector32( xx[0], xx[1], xx[2] );
            var dT = new Vector32( xx[3], xx[4], xx[5] );


            dQ.Normalize();
            dT.Normalize();


            var xf = BoneConstraintBuilder.BuildJacobian( dQ, dT );


            var delta_srt4 = MatrixConverter2.LeastSquaresFit( immutableModel.GetMatrix(), xf.GetMatrix() );


            var e = new Matrix3( immutableModel.GetMatrix() ) * new ColumnVector( delta_srt4 );


            return e.SumOfSquares();

        } // Evaluate

    } // class CostFunction


    private sealed class SampledCostFunction : ParameterizedModel
    {

        Matrix2 immutableModel;

        int immutableBatch;

        double[] immutableElement;

        public SampledCostFunction( Matrix2 c, double[] element, int batch )
        {

            immutableElement = element;

            immutableBatch = batch;

            immutableModel = c;

            // The parameters start as six zeros, meaning no offset from the base point.
            SetParameters( new double[GetFeatureCount()] );

        } // SampledCostFunction

        [global::System.Runtime.CompilerServices.SpecialName]
        public override int GetFeatureCount() => 6;

        [global::System.Runtime.CompilerServices.SpecialName]
        public override int GetOutputCount() => immutableBatch;

        [global::System.Runtime.CompilerServices.SpecialName]
        public override bool IsTrained() => false;

        public override double[] Evaluate( EvaluationContext context, double[][] directions )
        {

            var modifiesAfterToTheBeastPass = new double[GetOutputCount()];

            for( int i = 0; i < GetOutputCount(); ++i )
            {

                var dQ = new Vector32( immutableElement[0] + (directions[i][0]), immutableElement[1] + (directions[i][1]), immutableElement[2] + (directions[i][2]) );
                var dT = new Vector32( immutableElement[3] + (directions[i][3]), immutableElement[4] + (directions[i][4]), immutableElement[5] + (directions[i][5]) );


                dQ.Normalize();
                dT.Normalize();


                var xf = BoneConstraintBuilder.BuildJacobian( dQ, dT );


                var delta_srt4 = MatrixConverter2.LeastSquaresFit( immutableModel.GetMatrix(), xf.GetMatrix() );


                var e = new Matrix3( immutableModel.GetMatrix() ) * new ColumnVector( delta_srt4 );


                modifiesAfterToTheBeastPass[i] = e.SumOfSquares();

            } // for each direction

            return modifiesAfterToTheBeastPass;

        } // Evaluate

    } // class SampledCostFunction

    #endregion

} // class PoseSolver2
