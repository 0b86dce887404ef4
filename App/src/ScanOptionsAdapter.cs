/*
 * Exposes the fields of one ScanOptions object through get and set methods for six boolean flags
 * and a scale, and through getters only for the sample, weight, offset, matrix and covariance
 * data. Setters write straight into the held options, so GetOptions returns them with any changes
 * applied.
 */
using System;

public sealed class ScanOptionsAdapter
{
    private ScanOptions _data;


    /// <summary>
    /// Without an argument, the adapter wraps a newly constructed ScanOptions.
    /// </summary>
    public ScanOptionsAdapter() : this(new ScanOptions())
    {}

    public ScanOptionsAdapter(ScanOptions data)
    {
        _data = data;
    }


    public Boolean GetFirstFlag() { return _data.firstFlag; }
    public void SetFirstFlag(Boolean value) { _data.firstFlag = value; }

    public Boolean GetSecondFlag() { return _data.secondFlag; }
    public void SetSecondFlag(Boolean value) { _data.secondFlag = value; }

    public Boolean GetThirdFlag() { return _data.thirdFlag; }
    public void SetThirdFlag(Boolean value) { _data.thirdFlag = value; }

    public Boolean GetFourthFlag() { return _data.fourthFlag; }
    public void SetFourthFlag(Boolean value) { _data.fourthFlag = value; }

    public Boolean GetFifthFlag() { return  _data.fifthFlag; }
    public void SetFifthFlag(Boolean value) { _data.fifthFlag = value; }

    public Boolean GetSixthFlag() { return _data.sixthFlag; }
    public void SetSixthFlag(Boolean value) { _data.sixthFlag = value; }

    public Double GetScale() { return  _data.scale; }
    public void SetScale(Double value) { _data.scale = value; }

    public Double[] GetSamples() { return _data.samples; }
    public Double[] GetWeights() { return _data.weights; }
    public Double[,] GetMatrix() { return _data.matrix; }
    public Double[,] GetCovariance() { return _data.covariance; }
    public Double[] GetOffsets() { return _data.offsets; }
    public ScanOptions GetOptions() { return _data; }
}
