/// <summary>
/// Defines what a generic aggregation needs: a seed result, merging partial results, folding inputs
/// into a result, per-input value and weight measures, and filtering and scoring of interval node
/// pairs.
/// </summary>
public interface IAggregator<TInput, TResult>
{
    TResult GetSeed();
    TResult Combine(System.Collections.Generic.IEnumerable<TResult> results);
    TResult AggregateInputs(System.Collections.Generic.IEnumerable<TInput> inputs);
    double MeasureValue(TInput input);
    double MeasureWeight(TInput input);
    System.Collections.Generic.IEnumerable<IntervalNode<TInput, TResult>> FilterPairs(System.Collections.Generic.IEnumerable<IntervalNode<TInput, TResult>> pairs);
    double ScorePair(IntervalNode<TInput, TResult> pair);
    double ScorePairWeight(IntervalNode<TInput, TResult> pair);
}
