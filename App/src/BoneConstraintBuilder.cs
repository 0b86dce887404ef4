/// <summary>
/// Fits a 3D transform to the sample triples held in a SampleStore. BuildTransform first calls
/// ExpandBasis, which writes four rows per sample entry. The solution of that system supplies a
/// primary and a secondary basis vector. BuildJacobian spreads those two vectors into a 27×18
/// matrix, and a least-squares fit of the expanded matrix against it gives the result. When all
/// three store transforms exist, they are applied to that result at the end.
/// </summary>
public sealed class BoneConstraintBuilder
{
    public BoneConstraintBuilder(SampleStore samples)
    {
        Samples = samples;
    }

    public static int boneSetWorldMatrixNameSwitch = 7;

    private SampleStore Samples { get; set; }

    public Tensor3 BuildTransform()
    {
        Matrix2 basis = ExpandBasis();
        Tensor3 initial = WrapResult(basis);

        Vector32 primary = initial.GetPrimaryBasis();
        Vector32 secondary = initial.GetSecondaryBasis();

        ValueSourceBase jacobian = BuildJacobian(primary, secondary);

        Tensor3 result = new Tensor3(MatrixConverter2.LeastSquaresFit(basis.GetMatrix(), jacobian.GetMatrix()));

        // Only when transforms 0, 1 and 2 are all non-null is the fitted result passed through
        // them; otherwise it is returned in the fit's own frame.
        if (Samples.GetTransform(0) != null && Samples.GetTransform(1) != null && Samples.GetTransform(2) != null)
        {
            return result.Transform(Samples.GetTransform(0), Samples.GetTransform(1), Samples.GetTransform(2));
        }
        else
        {
            return result;
        }
    }

    public static ValueSourceBase BuildJacobian(Vector32 primary, Vector32 secondary)
    {
        ValueSourceBase jacobian = new ValueSourceBase(27, 18);

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    // Row 9i+3j+k takes secondary[k] in column 6i+j and -primary[j] in column
                    // 6i+3+k; for i=1, j=2, k=0 that is row 15, with columns 8 and 9.
                    jacobian.SetCell(secondary[k], 9 * i + j * 3 + k, 6 * i + j);
                    jacobian.SetCell(-primary[j], 9 * i + j * 3 + k, 6 * i + 3 + k);
                }
            }
        }

        return jacobian;
    }

    public Tensor3 WrapResult(Matrix2 basis)
    {
        return new Tensor3(MatrixConverter2.SolveSystem(basis));
    }

    public Matrix2 ExpandBasis()
    {
        // Each sample entry owns four consecutive rows, starting at i*4.
        Matrix2 m = new Matrix2(Samples.GetEntryCount() * 4);

        for (int i = 0; i < Samples.GetEntryCount(); i++)
        {
            for (int k = 0; k < 3; k++)
            {
                // When every transform is set, the source samples are read instead of the plain
                // samples.
                Vector32 first = Samples.AllTransformsSet() ? Samples.GetSourceSample(0, i) : Samples.GetSample(0, i);
                Vector32 second = Samples.AllTransformsSet() ? Samples.GetSourceSample(1, i) : Samples.GetSample(1, i);
                Vector32 third = Samples.AllTransformsSet() ? Samples.GetSourceSample(2, i) : Samples.GetSample(2, i);

                for (int row = 0; row < 4; row++)
                {
                    // Rows 0 to 3 map to the index pairs (0,0), (0,1), (1,0) and (1,1); row 3, for
                    // example, uses second[1] and third[1].
                    int secondIndex = row / 2;
                    int thirdIndex = row % 2;

                    m.pvp(first[k] * second[secondIndex] * third[thirdIndex], i * 4 + row, k, 2, 2);
                    m.pvp(-first[k] * third[thirdIndex], i * 4 + row, k, secondIndex, 2);
                    m.pvp(-first[k] * second[secondIndex], i * 4 + row, k, 2, thirdIndex);
                    m.pvp(first[k], i * 4 + row, k, secondIndex, thirdIndex);
                }
            }
        }

        return m;
    }
}
