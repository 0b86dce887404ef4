/*
 * Holds four child interval nodes as one composite node: its bounds come from the children's
 * bounds, its value comes from combining their values through the aggregator, and item and child
 * enumeration flatten the children. Restrict and Merge pass a range only to the children whose
 * ContainsRange accepts it, swap in whatever node each child returns, and then call ClearDirty.
 * Everything that visits the children goes through GetChildren, so they are always visited in the
 * order northwest, southeast, southwest, northeast.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class QuadNode<TItem, TValue> : IntervalNode<TItem, TValue> {
    /// <summary>
    /// The four child slots; the constructor rejects null for each, and they are later replaced
    /// only with the results of Restrict or Merge.
    /// </summary>
    private IntervalNode<TItem, TValue> southwest;
    private IntervalNode<TItem, TValue> southeast;
    private IntervalNode<TItem, TValue> northeast;
    private IntervalNode<TItem, TValue> northwest;
    /// <summary>
    /// Starts true; Duplicate clears it and sets it again only when at least one filtered child
    /// gets merged.
    /// </summary>
    private bool isEmpty;

    public QuadNode(IAggregator<TItem, TValue> aggregator, IntervalNode<TItem, TValue> northwest, IntervalNode<TItem, TValue> southeast, IntervalNode<TItem, TValue> southwest, IntervalNode<TItem, TValue> northeast) : base(aggregator) {
        // The four null checks run before any field is set, so a null argument leaves no
        // half-built node.
        if (northwest == null) {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194526303), ResourceStrings4.GetString(-194526276));
        }
        if (southeast == null) {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194526244), ResourceStrings4.GetString(-194526276));
        }
        if (southwest == null) {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194526249), ResourceStrings4.GetString(-194526276));
        }
        if (northeast == null) {
            throw new System.ArgumentNullException(ResourceStrings4.GetString(-194526238), ResourceStrings4.GetString(-194526276));
        }
        SetNorthwest(northwest);
        SetSoutheast(southeast);
        SetSouthwest(southwest);
        SetNortheast(northeast);
        isEmpty = true;
        // Must come after the four setters, because UpdateBounds reads the children through
        // GetChildren.
        UpdateBounds();
    }

    public IntervalNode<TItem, TValue> GetSouthwest() {
        return southwest;
    }

    private void SetSouthwest(IntervalNode<TItem, TValue> node) {
        southwest = node;
    }

    public IntervalNode<TItem, TValue> GetSoutheast() {
        return southeast;
    }

    private void SetSoutheast(IntervalNode<TItem, TValue> node) {
        southeast = node;
    }

    public IntervalNode<TItem, TValue> GetNortheast() {
        return northeast;
    }

    private void SetNortheast(IntervalNode<TItem, TValue> node) {
        northeast = node;
    }

    public IntervalNode<TItem, TValue> GetNorthwest() {
        return northwest;
    }

    private void SetNorthwest(IntervalNode<TItem, TValue> node) {
        northwest = node;
    }

    public override IEnumerable<TItem> EnumerateItems() {
        // Yields the items of each child in turn, in GetChildren order, with no sorting or
        // de-duplication.
        return GetChildren().SelectMany(child => child.EnumerateItems());
    }

    public override IEnumerable<IntervalNode<TItem, TValue>> EnumerateChildren() {
        return GetChildren().SelectMany(child => child.EnumerateChildren());
    }

    public override IntervalNode<TItem, TValue> Duplicate() {
        isEmpty = false;
        // Each child that passes the source's FilterPairs is merged back in, with ScorePair as the
        // start and ScorePairWeight as the end, so which children get it depends on their
        // ContainsRange.
        foreach (IntervalNode<TItem, TValue> child in GetSource().FilterPairs(EnumerateChildren())) {
            Merge(child, GetSource().ScorePair(child), GetSource().ScorePairWeight(child));
            isEmpty = true;
        }
        return this;
    }

    public override bool IsEmpty() {
        return isEmpty;
    }

    public override IntervalNode<TItem, TValue> Restrict(double start, double end) {
        // The range is validated before any child is touched, so no child is changed if validation
        // throws.
        ValidateRanges(start, end);
        if (GetNorthwest().ContainsRange(start, end)) {
            SetNorthwest(GetNorthwest().Restrict(start, end));
        }
        if (GetSoutheast().ContainsRange(start, end)) {
            SetSoutheast(GetSoutheast().Restrict(start, end));
        }
        if (GetSouthwest().ContainsRange(start, end)) {
            SetSouthwest(GetSouthwest().Restrict(start, end));
        }
        if (GetNortheast().ContainsRange(start, end)) {
            SetNortheast(GetNortheast().Restrict(start, end));
        }
        ClearDirty();
        return this;
    }

    public override IntervalNode<TItem, TValue> Merge(IntervalNode<TItem, TValue> node, double start, double end) {
        // A null node returns this unchanged, without validating the range or calling ClearDirty.
        if (node == null) {
            return this;
        }
        ValidateRanges(start, end);
        // Every child whose range check passes receives the node, not just the first, so a range
        // that spans several quadrants updates each of them.
        if (GetNorthwest().ContainsRange(start, end)) {
            SetNorthwest(GetNorthwest().Merge(node, start, end));
        }
        if (GetSoutheast().ContainsRange(start, end)) {
            SetSoutheast(GetSoutheast().Merge(node, start, end));
        }
        if (GetSouthwest().ContainsRange(start, end)) {
            SetSouthwest(GetSouthwest().Merge(node, start, end));
        }
        if (GetNortheast().ContainsRange(start, end)) {
            SetNortheast(GetNortheast().Merge(node, start, end));
        }
        ClearDirty();
        return this;
    }

    protected override void OnValueChanged() {
        IAggregator<TItem, TValue> source = GetSource();
        // Recomputes this node's value from the children's current values, handed to Combine in
        // GetChildren order.
        SetValue(source.Combine(GetChildren().Select(child => child.GetValue())));
    }

    /// <summary>
    /// This fixed order is the order of items, of values passed to Combine, and of the Min and
    /// Max evaluations.
    /// </summary>
    protected IEnumerable<IntervalNode<TItem, TValue>> GetChildren() {
        yield return GetNorthwest();
        yield return GetSoutheast();
        yield return GetSouthwest();
        yield return GetNortheast();
    }

    private void UpdateBounds() {
        // Example: if the children's lower bounds are 3, 1, 4 and 2, the lower bound becomes 1;
        // the upper bound and the two second bounds are taken the same way with Min or Max.
        SetLower(GetChildren().Min(child => child.GetLower()));
        SetUpper(GetChildren().Max(child => child.GetUpper()));
        SetSecondMin(GetChildren().Min(child => child.GetSecondMin()));
        SetSecondMax(GetChildren().Max(child => child.GetSecondMax()));
    }
}
