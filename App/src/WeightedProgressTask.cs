/// <summary>
/// Runs child steps, with the current one at CurrentIndex, and turns their reports into one overall
/// progress value and a remaining-time estimate on the session's ProcessingProgress. AddStep
/// weights each step by its ComputeValue() times the given weight. It registers ReportProgress
/// through SetValueChanged, plus a handler that reports 1. Execute sums the weights, so all steps
/// must be added before it runs. Only steps after the last untimed one feed the time estimate.
/// </summary>
abstract class WeightedProgressTask : SequenceNode {
    protected MotionCaptureSession host;
    System.DateTime startTime;
    System.DateTime timedStartTime;
    int firstTimedStep;
    System.DateTime endTime;
    System.TimeSpan elapsedTime;
    readonly string title;
    System.Collections.Generic.List<double> weights;
    double totalWeight;
    double timedWeight;

    protected WeightedProgressTask(MotionCaptureSession session, string title = "") {
        host = session;
        this.title = title;
        firstTimedStep = 0;
        timedStartTime = System.DateTime.MinValue;
        weights = new System.Collections.Generic.List<double>();
    }

    public System.TimeSpan GetElapsedTime() {
        return elapsedTime;
    }

    public override void Execute() {
        totalWeight = System.Linq.Enumerable.Sum(weights);
        timedWeight = System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(weights, IsTimedStep));
        startTime = System.DateTime.Now;
        base.Execute();
        host.ProcessingProgress.Show(false, title);
    }

    protected override void NotifyHandlers() {
        endTime = System.DateTime.Now;
        elapsedTime = endTime - startTime;
        host.ProcessingProgress.Hide(true);
        base.NotifyHandlers();
    }

    protected void ReportProgress(double fraction) {
        // Example: weights 2, 6 and 2 with CurrentIndex 1 and fraction 0.5 give (2 + 6 × 0.5) / 10
        // = 0.5. fraction is capped at 1 but not raised from below 0.
        var progress = (System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(weights, (weight, index) => index < CurrentIndex)) + weights[CurrentIndex] * System.Math.Min(fraction, 1)) / totalWeight;
        host.ProcessingProgress.ElapsedTime = System.DateTime.Now - startTime;
        // The timed clock starts at the first report from the first timed step, not at Execute.
        if (CurrentIndex == firstTimedStep && timedStartTime == System.DateTime.MinValue) timedStartTime = System.DateTime.Now;
        if (progress > 0 && CurrentIndex >= firstTimedStep) {
            var timedElapsed = System.DateTime.Now - timedStartTime;
            var timedProgress = (System.Linq.Enumerable.Sum(System.Linq.Enumerable.Where(weights, IsFinishedTimedStep)) + weights[CurrentIndex] * System.Math.Min(fraction, 1)) / timedWeight;
            // Elapsed timed time is scaled by the unfinished share over the finished share: timed
            // progress 3/8 after 30 s gives 30 × (5/8) / (3/8) = 50 s.
            host.ProcessingProgress.RemainingTime = new System.TimeSpan?(new System.TimeSpan((long)(timedElapsed.Ticks * (1 - timedProgress) / timedProgress)));
        }
        host.ProcessingProgress.Progress = progress;
    }

    public void AddStep(ObservableBase step, double weight, bool isTimed) {
        step.SetValueChanged(ReportProgress);
        step.AddHandler((sender, args) => {
            ReportProgress(1);
        });

        // ComputeValue is read once here, so later changes to it do not alter the step's weight.
        weights.Add(step.ComputeValue() * weight);
        base.AddChild(step);
        // Count because the step is already added; the first timed step is the next step
        // itself.
        if (!isTimed) firstTimedStep = Children.Count;
    }

    bool IsTimedStep(double weight, int index) {
        return index >= firstTimedStep;
    }

    bool IsFinishedTimedStep(double weight, int index) {
        if (index < firstTimedStep) return false;
        return index < CurrentIndex;
    }
}
