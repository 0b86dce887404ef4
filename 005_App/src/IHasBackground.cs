public interface IHasBackground
{
    BytePairKey Background { get; }
}
