using System;

/// <summary>
/// Raised when a calibration or tracking pass of the session ends: how long it ran, whether the
/// pass is enabled, and the calibration summary (null when the run was cancelled).
/// </summary>
public sealed class CalibrationEventArgs : EventArgs
{
    private TimeSpan elapsed;
    private bool enabled;
    private CalibrationSummary result;

    public TimeSpan GetElapsed()
    {
        return elapsed;
    }

    public void SetElapsed(TimeSpan value)
    {
        elapsed = value;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public CalibrationSummary GetResult()
    {
        return result;
    }

    public void SetResult(CalibrationSummary value)
    {
        result = value;
    }

    private CalibrationResult calibration;
    private CalibrationReport options;
    private System.Collections.Generic.IEnumerable<evveTix.Optics.MultiCameraSystemCalibrationStatistics> statistics;

    public CalibrationResult GetCalibration()
    {
        return calibration;
    }

    public void SetCalibration(CalibrationResult value)
    {
        calibration = value;
    }

    public CalibrationReport GetOptions()
    {
        return options;
    }

    public void SetOptions(CalibrationReport value)
    {
        options = value;
    }

    public System.Collections.Generic.IEnumerable<evveTix.Optics.MultiCameraSystemCalibrationStatistics> GetStatistics()
    {
        return statistics;
    }

    public void SetStatistics(System.Collections.Generic.IEnumerable<evveTix.Optics.MultiCameraSystemCalibrationStatistics> value)
    {
        statistics = value;
    }
}
