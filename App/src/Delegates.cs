/// <summary>
/// Defines callback signatures that take a double[] argument and an untyped object for caller
/// state. They differ in whether they return a scalar by ref or fill value, gradient, Jacobian or
/// Hessian arrays. VisibilityPredicate stands apart and decides visibility for a hosted view.
/// </summary>
public delegate bool VisibilityPredicate(IHostedView view, bool visible);

public delegate void SampleCallback(double[] arg, ref double func, double[] grad, object obj);

public delegate void ResultCallback(double[] arg, double[] values, ref double func, object obj);

public delegate void BufferCallback(double[] arg, double[] values, object obj);

public delegate void ScalarCallback(double[] arg, double func, object obj);

public delegate void MatrixSampleCallback(double[] arg, ref double func, double[] grad, double[,] hess, object obj);

public delegate void MatrixResultCallback(double[] arg, double[] values, ref double func, double[] grad, double[,] jac, object obj);

public delegate void MatrixCallback(double[] arg, double[] values, double[,] jac, object obj);

public delegate void ScalarRefCallback(double x, double a, double b, ref double result, object obj);

public delegate void SamplePairCallback(double[] arg, double func, double[] grad, object obj);

public delegate void RefSampleCallback(double[] arg, ref double func, object obj);
