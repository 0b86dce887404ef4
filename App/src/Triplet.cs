/// <summary>
/// Holds three int ids and tests whether a given id, or both ids of a pair, appear in any of its
/// three slots.
/// </summary>
internal struct Triplet
{
  public int First;
  public int Second;
  public int Third;

  public Triplet(int i, int j, int k)
  {
    this.First = i;
    this.Second = j;
    this.Third = k;
  }

  public bool Contains(int id)
  {
    return this.First == id || this.Second == id || this.Third == id;
  }

  public bool ContainsPair(int id0, int id1) => this.Contains(id0) && this.Contains(id1);
}
