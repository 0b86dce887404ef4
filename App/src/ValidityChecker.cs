public sealed class ValidityChecker
{
    /// <summary>
    /// Reads the adapter's options without a null check, so a null adapter throws.
    /// </summary>
    public static bool IsValid(ScanOptionsAdapter? adapter)
    {
        return bvl.zbj(adapter.GetOptions());
    }
}
