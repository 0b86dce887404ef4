public interface IArrayFactory<T>
{
    T[] CreateArray(int rows, int columns);
}
