/*
 * Holds a 3×3×3 array of doubles and mirrors it as three 3×3 Transform3 slices, where slice i
 * holds entry [i,j,k] at [j,k]. The indexer's setter writes both the flat array and the matching
 * slice, and Normalize and Contract write through it so the two stay in step. Two basis vectors
 * are derived lazily from the vectors MatrixConverter2 finds for the slices, and they are
 * normalized and cached on first use. BuildBufferA and BuildBufferB combine these bases with the
 * tensor-vector product. Contract changes coordinates on all three indices and returns a new,
 * normalized tensor.
 */
using System;
using System.Linq;

public sealed partial class Tensor3 {
    /// <summary>
    /// Row-major storage: element [i,j,k] sits at i*9 + j*3 + k, so [1,2,0] is index 15.
    /// </summary>
    private Double[] values;
    /// <summary>
    /// The three slice matrices, kept equal to values by SetValue and InitializeMatrices.
    /// </summary>
    private Transform3[] matrices;
    /// <summary>
    /// A null value means the basis has not been computed yet.
    /// </summary>
    private Vector32 primaryBasis;
    private Vector32 secondaryBasis;
    public Tensor3(Double[] values) {
        // A null argument gives 27 zeros. Otherwise the length follows the argument, and because
        // InitializeMatrices reads all 27 positions, fewer than 27 entries throws
        // IndexOutOfRangeException.
        this.values = new Double[values == null ? 27 : values.Length];
        for(Int32 i = 0;i < this.values.Length;i++) {
            this.values[i] = values == null ? 0 : values[i];
        }
        // This call must follow the copy, since the slices are filled from values.
        this.InitializeMatrices();
    }
    /// <summary>
    /// Returns the backing array itself. Writing into it changes values but not the slice matrices,
    /// whereas the indexer updates both.
    /// </summary>
    public Double[] GetValues() {
        return this.values;
    }
    public Boolean IsValid {
        get {
            // Returns false if any entry is NaN or positive or negative infinity.
            return !(this.values.Any(item => Double.IsNaN(item) || Double.IsInfinity(item)));
        }
    }
    public Transform3[] GetMatrices() {
        return this.matrices;
    }
    private void SetMatrices(Transform3[] value) {
        this.matrices = value;
    }
    public Transform3 GetFirstMatrix() {
        return this.GetMatrices()[0];
    }
    public Transform3 GetSecondMatrix() {
        return this.GetMatrices()[1];
    }
    public Transform3 GetThirdMatrix() {
        return this.GetMatrices()[2];
    }
    public Vector32 GetPrimaryBasis() {
        // Filled once. The element setters don't clear it, so it keeps the basis from the values
        // at the first call until SetPrimaryBasis replaces it.
        if(this.primaryBasis == null) {
            this.primaryBasis = this.ComputePrimaryBasis();
            this.primaryBasis.Normalize();
        }
        return this.primaryBasis;
    }
    /// <summary>
    /// Stores the vector as given, without normalizing it. Passing null makes the next
    /// GetPrimaryBasis recompute it.
    /// </summary>
    public void SetPrimaryBasis(Vector32 value) {
        this.primaryBasis = value;
    }
    public Vector32 GetSecondaryBasis() {
        if(this.secondaryBasis == null) {
            this.secondaryBasis = this.ComputeSecondaryBasis();
            this.secondaryBasis.Normalize();
        }
        return this.secondaryBasis;
    }
    public void SetSecondaryBasis(Vector32 value) {
        this.secondaryBasis = value;
    }
    /// <summary>
    /// Each GetElement/SetElement pair goes through the indexer with its three digits as i, j, k.
    /// For example, GetElement102 reads values[1*9 + 0*3 + 2] = values[11], and SetElement102 also
    /// updates slice 1 at [0,2].
    /// </summary>
    public Double GetElement000() {
        return this[0,0,0];
    }
    public void SetElement000(Double value) {
        this[0,0,0] = value;
    }
    public Double GetElement001() {
        return this[0,0,1];
    }
    public void SetElement001(Double value) {
        this[0,0,1] = value;
    }
    public Double GetElement002() {
        return this[0,0,2];
    }
    public void SetElement002(Double value) {
        this[0,0,2] = value;
    }
    public Double GetElement010() {
        return this[0,1,0];
    }
    public void SetElement010(Double value) {
        this[0,1,0] = value;
    }
    public Double GetElement011() {
        return this[0,1,1];
    }
    public void SetElement011(Double value) {
        this[0,1,1] = value;
    }
    public Double GetElement012() {
        return this[0,1,2];
    }
    public void SetElement012(Double value) {
        this[0,1,2] = value;
    }
    public Double GetElement020() {
        return this[0,2,0];
    }
    public void SetElement020(Double value) {
        this[0,2,0] = value;
    }
    public Double GetElement021() {
        return this[0,2,1];
    }
    public void SetElement021(Double value) {
        this[0,2,1] = value;
    }
    public Double GetElement022() {
        return this[0,2,2];
    }
    public void SetElement022(Double value) {
        this[0,2,2] = value;
    }
    public Double GetElement100() {
        return this[1,0,0];
    }
    public void SetElement100(Double value) {
        this[1,0,0] = value;
    }
    public Double GetElement101() {
        return this[1,0,1];
    }
    public void SetElement101(Double value) {
        this[1,0,1] = value;
    }
    public Double GetElement102() {
        return this[1,0,2];
    }
    public void SetElement102(Double value) {
        this[1,0,2] = value;
    }
    public Double GetElement110() {
        return this[1,1,0];
    }
    public void SetElement110(Double value) {
        this[1,1,0] = value;
    }
    public Double GetElement111() {
        return this[1,1,1];
    }
    public void SetElement111(Double value) {
        this[1,1,1] = value;
    }
    public Double GetElement112() {
        return this[1,1,2];
    }
    public void SetElement112(Double value) {
        this[1,1,2] = value;
    }
    public Double GetElement120() {
        return this[1,2,0];
    }
    public void SetElement120(Double value) {
        this[1,2,0] = value;
    }
    public Double GetElement121() {
        return this[1,2,1];
    }
    public void SetElement121(Double value) {
        this[1,2,1] = value;
    }
    public Double GetElement122() {
        return this[1,2,2];
    }
    public void SetElement122(Double value) {
        this[1,2,2] = value;
    }
    public Double GetElement200() {
        return this[2,0,0];
    }
    public void SetElement200(Double value) {
        this[2,0,0] = value;
    }
    public Double GetElement201() {
        return this[2,0,1];
    }
    public void SetElement201(Double value) {
        this[2,0,1] = value;
    }
    public Double GetElement202() {
        return this[2,0,2];
    }
    public void SetElement202(Double value) {
        this[2,0,2] = value;
    }
    public Double GetElement210() {
        return this[2,1,0];
    }
    public void SetElement210(Double value) {
        this[2,1,0] = value;
    }
    public Double GetElement211() {
        return this[2,1,1];
    }
    public void SetElement211(Double value) {
        this[2,1,1] = value;
    }
    public Double GetElement212() {
        return this[2,1,2];
    }
    public void SetElement212(Double value) {
        this[2,1,2] = value;
    }
    public Double GetElement220() {
        return this[2,2,0];
    }
    public void SetElement220(Double value) {
        this[2,2,0] = value;
    }
    public Double GetElement221() {
        return this[2,2,1];
    }
    public void SetElement221(Double value) {
        this[2,2,1] = value;
    }
    public Double GetElement222() {
        return this[2,2,2];
    }
    public void SetElement222(Double value) {
        this[2,2,2] = value;
    }
    /// <summary>
    /// Composition with rotation matrices
    /// </summary>
    public Tensor3 Transform(IntrinsicsMatrix first,IntrinsicsMatrix second,IntrinsicsMatrix third) {
        // Only the second and third matrices are inverted before the contraction; the first is
        // used as given.
        return this.Contract(first,IntrinsicsMatrix.CreateInverse(second),IntrinsicsMatrix.CreateInverse(third));
    }
    /// <summary>
    /// Each output entry sums 27 products: ret[s,m,n] = Σ
    /// first[p,s]·second[m,q]·third[n,r]·this[p,q,r]. So first is applied through its column index
    /// s, and the other two through their row indices; 27 outputs times 27 terms makes 729
    /// products. Normalize then scales the result to unit norm, so the overall scale is not kept.
    /// </summary>
    public Tensor3 Contract(Transform3 first,Transform3 second,Transform3 third) {
        Tensor3 ret = new Tensor3();
        for(Int32 s = 0;s < 3;s++) {
            for(Int32 m = 0;m < 3;m++) {
                for(Int32 n = 0;n < 3;n++) {
                    Double sm = 0.0;
                    for(Int32 p = 0;p < 3;p++) {
                        for(Int32 q = 0;q < 3;q++) {
                            for(Int32 r = 0;r < 3;r++) {
                                sm += first[p,s] * second[m,q] * third[n,r] * this[p,q,r];
                            }
                        }
                    }
                    // Written through the indexer so that ret's slices match its values.
                    ret[s,m,n] = sm;
                }
            }
        }
        ret.Normalize();
        return ret;
    }
    public Buffer3 BuildBufferA() {
        // The skew matrix of the primary basis times the matrix this * secondary basis.
        // BuildBufferB swaps the two bases and also swaps the tensor's last two indices.
        return new Buffer3(this.GetPrimaryBasis().ToSkewMatrix() * (this * this.GetSecondaryBasis()));
    }
    public Buffer3 BuildBufferB() {
        return new Buffer3(this.GetSecondaryBasis().ToSkewMatrix() * (this.Transpose() * this.GetPrimaryBasis()));
    }
    /// <summary>
    /// Contracts the last index with c and stores the result transposed: ret[j,i] = Σk
    /// a[i,j,k]·c[k]. For example, ret[0,1] = a[1,0,0]c[0] + a[1,0,1]c[1] + a[1,0,2]c[2].
    /// </summary>
    public static Transform3 operator *(Tensor3 a,Vector32 c) {
        Transform3 ret = new Transform3();
        for(Int32 i = 0;i < 3;i++) {
            for(Int32 j = 0;j < 3;j++) {
                Double q = 0.0;
                for(Int32 k = 0;k < 3;k++) {
                    q += a[i,j,k] * c[k];
                }
                ret[j,i] = q;
            }
        }
        return ret;
    }
    /// <summary>
    /// Swaps the last two indices, ret[i,j,k] = this[i,k,j], which transposes each slice matrix and
    /// keeps the slice order.
    /// </summary>
    private Tensor3 Transpose() {
        Tensor3 ret = new Tensor3();
        for(Int32 i = 0;i < 3;i++) {
            for(Int32 j = 0;j < 3;j++) {
                for(Int32 k = 0;k < 3;k++) {
                    ret[i,j,k] = this[i,k,j];
                }
            }
        }
        return ret;
    }
    private Vector32 ComputeSecondaryBasis() {
        // Each slice gives one vector from MatrixConverter2.NullVector, and the three fill rows 0,
        // 1 and 2 of a 3×3 ValueSourceBase. MatrixConverter2.SolveSystem turns that grid into the
        // returned vector, which is left unnormalized; GetSecondaryBasis normalizes it.
        Double[] first = MatrixConverter2.NullVector(this.GetFirstMatrix().ToArray());
        Double[] second = MatrixConverter2.NullVector(this.GetSecondMatrix().ToArray());
        Double[] third = MatrixConverter2.NullVector(this.GetThirdMatrix().ToArray());
        ValueSourceBase u = new ValueSourceBase(3,3);
        for(Int32 i = 0;i < 3;i++) {
            u.SetCell(first[i],0,i);
            u.SetCell(second[i],1,i);
            u.SetCell(third[i],2,i);
        }
        Vector32 ret = new Vector32(MatrixConverter2.SolveSystem(u));
        return ret;
    }
    private Vector32 ComputePrimaryBasis() {
        // Applies the same procedure to the tensor with j and k swapped, that is, to the
        // transposed slices.
        return this.Transpose().ComputeSecondaryBasis();
    }
    public Double this[Int32 i,Int32 j,Int32 k] {
        get {
            return this.GetValue(i,j,k);
        }
        set {
            this.SetValue(value,i,j,k);
        }
    }
    private Double GetValue(Int32 i,Int32 j,Int32 k) {
        // The indices are not checked one by one; only the flat position is bounded by the array
        // length.
        return this.values[i * 9 + j * (3) + k];
    }
    private void SetValue(Double value,Int32 i,Int32 j,Int32 k) {
        // Writes the flat array first, then the slice. The slice array must already exist, so
        // InitializeMatrices has to have run.
        this.values[i * 9 + j * (3) + k] = value;
        this.GetMatrices()[i][j,k] = value;
    }
    private void InitializeMatrices() {
        this.SetMatrices(new Transform3[3]);
        for(Int32 i = 0;i < 3;i++) {
            this.GetMatrices()[i] = new Transform3();
            for(Int32 j = 0;j < 3;j++) {
                for(Int32 k = 0;k < 3;k++) {
                    // Reads through the indexer, so all 27 positions must exist in values.
                    this.GetMatrices()[i][j,k] = this[i,j,k];
                }
            }
        }
    }
    public void Normalize() {
        // Sums the squares of every stored value.
        Double magn = 0.0;
        for(Int32 i = 0;i < this.values.Length;i++) {
            magn += this.values[i] * this.values[i];
        }
        // An all-zero tensor is returned unchanged rather than divided by zero.
        if(magn == 0.0) {
            return;
        }
        magn = Math.Sqrt(magn);
        // Divides through the indexer so the slices follow. For example, with all 27 entries equal
        // to 2, magn is sqrt(108) ≈ 10.39 and each entry becomes about 0.192.
        for(Int32 i = 0;i < 3;i++) {
            for(Int32 j = 0;j < 3;j++) {
                for(Int32 k = 0;k < 3;k++) {
                    this[i,j,k] /= magn;
                }
            }
        }
    }
}
