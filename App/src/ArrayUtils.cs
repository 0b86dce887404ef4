/// <summary>
/// Static helpers that read an array's length or its dimension sizes (0 as rows, 1 as columns) and
/// swap two variables through ref parameters.
/// </summary>
public sealed class ArrayUtils
{
    public static int GetLength<T>(T[] array)
    {
        return array.Length;
    }

    public static int GetRowCount<T>(T[,] array)
    {
        return array.GetLength(0);
    }

    public static int GetColumnCount<T>(T[,] array)
    {
        return array.GetLength(1);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T t = a;
        a = b;
        b = t;
    }
}
