/*
 * Recovers the relative pose of the second and third camera, each measured against the first, and
 * brings the third pose onto the scale of the second. Solve sets the primary result from the first
 * basis. It then has Transformer evaluate the grid samples at startIndex against the second basis
 * and at endIndex against the third, each on its own buffer built from source. Finally, it
 * computes one scale factor from every grid entry and pushes it into the third translation before
 * rebuilding the tertiary result. The constructor only stores the inputs and clears the three
 * results, which stay null until Solve has run.
 */
using System;

public sealed class ProbeSolver {
    private Tensor3 source;
    private SampleStore grid;
    private CameraMatrix firstBasis;
    private CameraMatrix secondBasis;
    private CameraMatrix thirdBasis;
    private int order;
    private int startIndex;
    private int endIndex;
    private CameraMatrix2 primary;
    private CameraMatrix2 secondary;
    private CameraMatrix2 tertiary;

    public ProbeSolver(Tensor3 source, SampleStore grid, CameraMatrix firstBasis, CameraMatrix secondBasis, CameraMatrix thirdBasis, int order, int startIndex, int endIndex) {
        this.SetSource(source);
        this.SetGrid(grid);
        this.SetFirstBasis(firstBasis);
        this.SetSecondBasis(secondBasis);
        this.SetThirdBasis(thirdBasis);
        this.SetOrder(order);
        this.SetStartIndex(startIndex);
        this.SetEndIndex(endIndex);
        this.SetPrimary(null);
        this.SetSecondary(null);
        this.SetTertiary(null);
    }

    public Tensor3 GetSource() {
        return this.source;
    }

    private void SetSource(Tensor3 value) {
        this.source = value;
    }

    public SampleStore GetGrid() {
        return this.grid;
    }

    private void SetGrid(SampleStore value) {
        this.grid = value;
    }

    public CameraMatrix GetFirstBasis() {
        return this.firstBasis;
    }

    private void SetFirstBasis(CameraMatrix value) {
        this.firstBasis = value;
    }

    public CameraMatrix GetSecondBasis() {
        return this.secondBasis;
    }

    private void SetSecondBasis(CameraMatrix value) {
        this.secondBasis = value;
    }

    public CameraMatrix GetThirdBasis() {
        return this.thirdBasis;
    }

    private void SetThirdBasis(CameraMatrix value) {
        this.thirdBasis = value;
    }

    public int GetOrder() {
        return this.order;
    }

    private void SetOrder(int value) {
        this.order = value;
    }

    public int GetStartIndex() {
        return this.startIndex;
    }

    private void SetStartIndex(int value) {
        this.startIndex = value;
    }

    public int GetEndIndex() {
        return this.endIndex;
    }

    private void SetEndIndex(int value) {
        this.endIndex = value;
    }

    public CameraMatrix2 GetPrimary() {
        return this.primary;
    }

    private void SetPrimary(CameraMatrix2 value) {
        this.primary = value;
    }

    public CameraMatrix2 GetSecondary() {
        return this.secondary;
    }

    private void SetSecondary(CameraMatrix2 value) {
        this.secondary = value;
    }

    public CameraMatrix2 GetTertiary() {
        return this.tertiary;
    }

    private void SetTertiary(CameraMatrix2 value) {
        this.tertiary = value;
    }

    public void Solve() {
        this.SetPrimary(new CameraMatrix2(this.GetFirstBasis()));

        // The three inverses are computed once and shared by both Evaluate calls and the per-entry
        // loop.
        CameraMatrix firstInverse = CameraMatrix.Invert(this.GetFirstBasis());
        CameraMatrix secondInverse = CameraMatrix.Invert(this.GetSecondBasis());
        CameraMatrix thirdInverse = CameraMatrix.Invert(this.GetThirdBasis());

        Transformer firstTransformer = Transformer.Create(this.GetSource().BuildBufferA(), this.GetFirstBasis(), this.GetSecondBasis());
        this.SetSecondary(firstTransformer.Evaluate(this.GetGrid(), this.GetOrder(), this.GetStartIndex(), firstInverse, secondInverse, this.GetSecondBasis()));

        Transformer secondTransformer = Transformer.Create(this.GetSource().BuildBufferB(), this.GetFirstBasis(), this.GetThirdBasis());
        this.SetTertiary(secondTransformer.Evaluate(this.GetGrid(), this.GetOrder(), this.GetEndIndex(), firstInverse, thirdInverse, this.GetThirdBasis()));

        double sum = 0;
        // For each entry, the start and end samples become rays through rotation times inverse
        // camera matrix. The absolute dot product of endRay with skew(startRay) times rotation
        // times translation is taken for each pose, and their ratio, second over third, is summed.
        // For example, ratios 1.5 and 2.5 over two entries give scale 2.0.
        for (int i = 0; i < this.GetGrid().GetEntryCount(); i++) {
            Vector32 startSample = this.GetGrid().GetSampleNormalized(this.GetStartIndex(), i);
            Vector32 endSample = this.GetGrid().GetSampleNormalized(this.GetEndIndex(), i);

            // These rotations do not depend on i, so every pass builds the same two transforms.
            Transform3 secondRotation = Transform3.FromBase(this.GetSecondary().GetRotation());
            Transform3 thirdRotation = Transform3.FromBase(this.GetTertiary().GetRotation());

            ColumnVector startRay = (Matrix3)(secondRotation * (Transform3)secondInverse) * (ColumnVector)startSample;
            ColumnVector endRay = (Matrix3)(thirdRotation * (Transform3)thirdInverse) * (ColumnVector)endSample;

            Transform3 skew = Vector32.ToSkewMatrix(startRay);
            double secondDistance = Math.Abs(ColumnVector.Dot(endRay, (Matrix3)(skew * secondRotation) * (ColumnVector)this.GetSecondary().GetTranslation()));
            double thirdDistance = Math.Abs(ColumnVector.Dot(endRay, (Matrix3)(skew * thirdRotation) * (ColumnVector)this.GetTertiary().GetTranslation()));

            // A thirdDistance of zero gives an infinite or NaN ratio, which carries into the
            // scale.
            sum += secondDistance / thirdDistance;
        }

        // With zero grid entries this is 0 divided by 0, giving NaN.
        double scale = sum / this.GetGrid().GetEntryCount();
        this.GetTertiary().GetTranslation().Push(scale);
        // The tertiary result is rebuilt from the third basis and the tertiary rotation and
        // translation after the scale was pushed.
        this.SetTertiary(new CameraMatrix2(this.GetThirdBasis(), this.GetTertiary().GetRotation(), this.GetTertiary().GetTranslation()));
    }
}
