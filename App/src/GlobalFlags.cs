/// <summary>
/// Holds one static bool for the whole process, false until assigned.
/// </summary>
public sealed class GlobalFlags
{
    public static bool IsEnabled;
}
