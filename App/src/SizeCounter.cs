/// <summary>
/// Counts two features per constraint after the solver's parameters; FillSample writes base values,
/// calls SmoothSpine, then reads constraint rotations starting at that offset.
/// </summary>
public sealed class SizeCounter : IkSolverBase
{
	public override int GetFeatureCount()
	{
		return this.Solver.GetParameterCount() + this.Constraints.Count * 2;
	}
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		base.ApplyOptions(viewport);
	}
	public override void FillSample(double[] values, PoseStore store)
	{
		base.FillSample(values, store);
		SmoothSpine(store);
		var offset = this.Solver.GetParameterCount();

		ReadConstraintRotations(ref offset, values, store);
	}
}
