/// <summary>
/// Callback taking input and output arrays, a by-reference result, extra values and state.
/// </summary>
public delegate void SolverCallback(double[] input, double[] output, ref double result, double[] extra, object state);
