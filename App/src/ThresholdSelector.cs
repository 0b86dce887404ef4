/*
 * Sets the rules used to aggregate color ranges. Values come from a range's minimum and weights
 * from its maximum, and the seed has weight -1. FilterPairs keeps nodes whose weight exceeds the
 * minimum score. When minimumSpan is above 1, it also requires a wide enough integer span.
 * SelectBest then keeps only the heaviest node.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX;

public sealed class ThresholdSelector : IAggregator<ColorRange, WeightedColor>
{
    private double minimumScore;
    private int minimumSpan;

    public ThresholdSelector(int minimumSpan = 1)
    {
        // The default score threshold is 0.07, which a node's weight must strictly exceed.
        SetMinimumScore(0.07);
        this.minimumSpan = minimumSpan;
    }

    public double GetMinimumScore()
    {
        return minimumScore;
    }

    public void SetMinimumScore(double value)
    {
        minimumScore = value;
    }

    public WeightedColor GetSeed()
    {
        // A seed weight of -1 lies below any non-negative weight.
        return new WeightedColor(default(Color), -1d);
    }

    public WeightedColor Combine(IEnumerable<WeightedColor> results)
    {
        return new WeightedColor(results);
    }

    public WeightedColor AggregateInputs(IEnumerable<ColorRange> inputs)
    {
        return new WeightedColor(inputs);
    }

    public double MeasureValue(ColorRange range)
    {
        return range.GetMinimum();
    }

    public double MeasureWeight(ColorRange range)
    {
        return range.GetMaximum();
    }

    public IEnumerable<IntervalNode<ColorRange, WeightedColor>> FilterPairs(IEnumerable<IntervalNode<ColorRange, WeightedColor>> pairs)
    {
        // The span check applies only when minimumSpan is above 1; at 1 or below, only the score
        // is tested.
        if (minimumSpan > 1)
        {
            return pairs.Where(IsAcceptable);
        }

        return pairs.Where(t => t.GetValue().GetWeight() > GetMinimumScore());
    }

    public IEnumerable<IntervalNode<ColorRange, WeightedColor>> SelectBest(IEnumerable<IntervalNode<ColorRange, WeightedColor>> pairs)
    {
        // Count, ElementAt and Skip each enumerate pairs, so a lazy sequence is evaluated more
        // than once.
        if (pairs.Count() == 0)
        {
            return Enumerable.Empty<IntervalNode<ColorRange, WeightedColor>>();
        }

        var best = pairs.ElementAt(0);
        foreach (var candidate in pairs.Skip(1))
        {
            // The comparison is strict, so on equal weights the earlier node is kept.
            if (candidate.GetValue().GetWeight() > best.GetValue().GetWeight())
            {
                best = candidate;
            }
        }

        return Enumerable.Repeat(best, 1);
    }

    public double ScorePair(IntervalNode<ColorRange, WeightedColor> pair)
    {
        return pair.GetMidpoint();
    }

    public double ScorePairWeight(IntervalNode<ColorRange, WeightedColor> pair)
    {
        return pair.GetSecondMidpoint();
    }

    private bool IsAcceptable(IntervalNode<ColorRange, WeightedColor> pair)
    {
        return pair.GetValue().GetWeight() > GetMinimumScore()
            && (int)(pair.GetUpper() - pair.GetLower()) + 1 >= minimumSpan;
    }
}
