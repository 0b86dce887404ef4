/*
 * Base for error functions: it holds a parameter array sized by the derived class and the lowest
 * error seen, which starts at double.MaxValue.
 */
using SharpDX;
using evveTix.ModelData;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// パラメーターに対する誤差を計算する関数の基底クラス。
/// </summary>
public abstract class ObjectiveFunction
{
    /// <summary>
    /// 評価するパラメーター。
    /// </summary>
    private double[] parameters;
    public abstract int GetParameterCount();
    public abstract bool IsValid();
    public abstract double ComputeError(double[] values);
    public double BestError = double.MaxValue;
    /// <summary>
    /// パラメーター返却
    /// </summary>
    public double[] GetParameters()
    {
        return this.parameters;
    }

    /// <summary>
    /// パラメーターを設定する。
    /// </summary>
    protected void SetParameters(double[] values)
    {
        this.parameters = values;
    }

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public ObjectiveFunction()
    {
        // GetParameterCount runs before the derived constructor body, so its override must not
        // rely on state set there; the int constructor avoids this call.
        this.SetParameters(new double[this.GetParameterCount()]);
    }

    protected ObjectiveFunction(int count)
    {
        this.SetParameters(new double[count]);
    }
}
