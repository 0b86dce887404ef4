/*
 * An interval node that holds a list of T0 items over two ranges. Restrict splits it at (n, n1)
 * into four SplitNodes, each with its own copy of the items, and wraps them in a QuadNode.
 * Duplicate splits at the point scored by the source. Merge splits only when given a node equal to
 * this one. When the value changes, it is recomputed from the source: the seed if there are no
 * items, otherwise the aggregate of the items.
 */
using System.Collections.Generic;

public sealed partial class SplitNode<T0, T1> : IntervalNode<T0, T1>
{
    private List<T0> coordinates;

    public override IEnumerable<T0> EnumerateItems()
    {
        foreach (var coordinate in coordinates)
            yield return coordinate;
    }

    public override IEnumerable<IntervalNode<T0, T1>> EnumerateChildren()
    {
        // The node reports itself as its only child.
        yield return this;
    }

    public override IntervalNode<T0, T1> Duplicate()
    {
        return Restrict(GetSource().ScorePair(this), GetSource().ScorePairWeight(this));
    }

    public override IntervalNode<T0, T1> Restrict(double n, double n1)
    {
        ValidateRanges(n, n1);
        // Each quadrant combines one half of the first range ([lower, n] or [n, upper]) with one
        // half of the second ([secondMin, n1] or [n1, secondMax]). ToArray gives each child its
        // own copy of the items.
        IntervalNode<T0, T1> south1 = new SplitNode<T0, T1>(n, GetUpper(), n1, GetSecondMax(), GetSource(), coordinates.ToArray());
        IntervalNode<T0, T1> south2 = new SplitNode<T0, T1>(n, GetUpper(), GetSecondMin(), n1, GetSource(), coordinates.ToArray());
        IntervalNode<T0, T1> east1 = new SplitNode<T0, T1>(GetLower(), n, GetSecondMin(), n1, GetSource(), coordinates.ToArray());
        IntervalNode<T0, T1> east2 = new SplitNode<T0, T1>(GetLower(), n, n1, GetSecondMax(), GetSource(), coordinates.ToArray());
        return new QuadNode<T0, T1>(GetSource(), south1, south2, east1, east2);
    }

    public override IntervalNode<T0, T1> Merge(IntervalNode<T0, T1> node, double n, double n1)
    {
        if (node == null)
            return this;
        ValidateRanges(n, n1);
        // A node that is not equal to this one leaves this node unchanged, without splitting.
        return Equals(node) ? Restrict(n, n1) : (IntervalNode<T0, T1>) this;
    }

    public override bool IsEmpty()
    {
        return true;
    }

    protected override void OnValueChanged()
    {
        if (coordinates.Count == 0)
            SetValue(GetSource().GetSeed());
        else
            SetValue(GetSource().AggregateInputs(EnumerateItems()));
    }
}
