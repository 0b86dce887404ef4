/*
 * Tracker hit text that shows the hovered frame followed by the title and Y value of the first
 * three series at that same frame.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;

internal sealed class SeriesTrackerHitResult : TrackerHitResult
{
    private Collection<Series> _AxisCollection;

    /// <summary>
    /// Placeholders in order are the frame, then a title and value pair for each of three series.
    /// </summary>
    private const string DefaultFormatString = "Frame:{0}\n{1}:{2}\n{3}:{4}\n{5}:{6}";

    public SeriesTrackerHitResult(Series series, DataPoint dataPoint, ScreenPoint position, object item, double index, string text)
    {
        Series = series;
        DataPoint = dataPoint;
        Position = position;
        Item = item;
        Index = index;
        Text = text;
    }

    public SeriesTrackerHitResult(TrackerHitResult trackerHit, Collection<Series> axColl):
        this(trackerHit.Series,
        trackerHit.DataPoint,
        trackerHit.Position,
        trackerHit.Item,
        trackerHit.Index,
        trackerHit.Text)
    {
        _AxisCollection = axColl;
    }

    /// <summary>
    /// The X value is rounded to an int with Convert.ToInt32, which rounds halves to even. The
    /// collection must hold at least three series.
    /// </summary>
    public override string ToString()
    {
        int xValue = Convert.ToInt32(this.DataPoint.X);
        return String.Format(DefaultFormatString, xValue, 
            _AxisCollection[0].Title,
            GetLineYByXValue(_AxisCollection[0], xValue),
            _AxisCollection[1].Title,
            GetLineYByXValue(_AxisCollection[1], xValue),
            _AxisCollection[2].Title,
            GetLineYByXValue(_AxisCollection[2], xValue));
    }

    /// <summary>
    /// Linear scan for the first point whose rounded X equals the frame; 0 is returned when no
    /// point matches.
    /// </summary>
    private double GetLineYByXValue(Series s, int xValue)
    {
        LineSeries line = s as LineSeries;
        double value = 0;
        foreach (DataPoint point in line.Points)
        {
            if (Convert.ToInt32(point.X) != xValue)
                continue;

            value = point.Y;
            break;
        }
        return value;
    }
}
