/*
 * Keeps a TProperty value for a node covering a two-dimensional range, lower to upper on one axis
 * and secondMin to secondMax on the other. The IAggregator passed to the constructor places an
 * item in that range through MeasureValue and MeasureWeight. Subclasses set the bounds through the
 * protected setters and provide merging, restriction, copying and enumeration, while this class
 * tests containment and validates coordinates against the bounds.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Linq;

public abstract class IntervalNode<TItem, TProperty>
{
    private TProperty value;

    /// <summary>
    /// Set by SetValue and cleared only by ClearDirty; while it is false, each GetValue call runs
    /// OnValueChanged before returning value.
    /// </summary>
    private bool isDirty;

    private double upper;

    private double lower;

    private double secondMax;

    private double secondMin;

    private IAggregator<TItem, TProperty> source;

    public abstract IEnumerable<TItem> EnumerateItems();

    public abstract IEnumerable<IntervalNode<TItem, TProperty>> EnumerateChildren();

    public abstract IntervalNode<TItem, TProperty> Merge(IntervalNode<TItem, TProperty> other, double first, double second);

    public abstract IntervalNode<TItem, TProperty> Duplicate();

    public abstract IntervalNode<TItem, TProperty> Restrict(double first, double second);

    public abstract bool IsEmpty();

    protected abstract void OnValueChanged();

    /// <summary>
    /// Rejects a null aggregator, since ContainsItem calls it through GetSource without a null
    /// check.
    /// </summary>
    protected IntervalNode(IAggregator<TItem, TProperty> source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194526603), ResourceStrings4.GetString(-194526592));
        }

        this.SetSource(source);
    }

    public TProperty GetValue()
    {
        if (!this.isDirty)
        {
            this.OnValueChanged();
        }

        return this.value;
    }

    public void SetValue(TProperty property)
    {
        this.value = property;
        this.MarkDirty();
    }

    /// <summary>
    /// Example: lower 2 and upper 6 give 4; GetSecondMidpoint does the same on the second axis.
    /// </summary>
    public double GetMidpoint()
    {
        return (this.GetLower() + this.GetUpper()) / 2d;
    }

    public double GetUpper()
    {
        return this.upper;
    }

    protected void SetUpper(double v)
    {
        this.upper = v;
    }

    public double GetLower()
    {
        return this.lower;
    }

    protected void SetLower(double v)
    {
        this.lower = v;
    }

    public double GetSecondMidpoint()
    {
        return (this.GetSecondMin() + this.GetSecondMax()) / 2d;
    }

    public double GetSecondMax()
    {
        return this.secondMax;
    }

    protected void SetSecondMax(double v)
    {
        this.secondMax = v;
    }

    public double GetSecondMin()
    {
        return this.secondMin;
    }

    protected void SetSecondMin(double v)
    {
        this.secondMin = v;
    }

    protected IAggregator<TItem, TProperty> GetSource()
    {
        return this.source;
    }

    private void SetSource(IAggregator<TItem, TProperty> value)
    {
        this.source = value;
    }

    /// <summary>
    /// Returns true as soon as one item lies outside this node's ranges, per IsOutside; an empty
    /// array gives false.
    /// </summary>
    public bool AnyContained(TItem[] items)
    {
        return items.Any(this.IsOutside);
    }

    /// <summary>
    /// Each axis is half-open: lower 0 and upper 10 accept first 0 but reject first 10.
    /// </summary>
    public bool ContainsRange(double first, double second)
    {
        return (this.GetLower() <= first) && (this.GetUpper() > first) &&
               (this.GetSecondMin() <= second) && (this.GetSecondMax() > second);
    }

    public bool ContainsItem(TItem item)
    {
        return this.ContainsRange(this.GetSource().MeasureValue(item), this.GetSource().MeasureWeight(item));
    }

    protected void ClearDirty()
    {
        this.isDirty = false;
    }

    /// <summary>
    /// Requires both values strictly inside their ranges, open at both ends unlike ContainsRange.
    /// The first check fires only when both are out, with its own message; otherwise the next two
    /// report whichever single axis fails. Example: lower 0, upper 10 and first 10 pass the outer
    /// test, so an in-range second leads to the second throw.
    /// </summary>
    protected void ValidateRanges(double first, double second)
    {
        if ((first <= this.GetLower()) || (first >= (this.GetUpper() - double.Epsilon)))
        {
            if ((second <= this.GetSecondMin()) || (second >= (this.GetSecondMax() - double.Epsilon)))
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194526560), ResourceStrings4.GetString(-194526532));
            }
        }

        if ((first <= this.GetLower()) || (first >= this.GetUpper()))
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194519793), ResourceStrings4.GetString(-194519782));
        }

        if ((second <= this.GetSecondMin()) || (second >= this.GetSecondMax()))
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194519700), ResourceStrings4.GetString(-194519705));
        }
    }

    private void MarkDirty()
    {
        this.isDirty = true;
    }

    private bool IsOutside(TItem item)
    {
        return !this.ContainsItem(item);
    }
}
