public interface IHasBackground
{
    BytePairKey Background { get; }
    void Process(byte[] source, int length, byte[] destination);
}
