/*
 * Holds show/hide toggles for the series of one metric, copied from the first plot row's model
 * when the object is built. ApplySeriesVisibility writes them back by position to the same
 * metric's model in every row and redraws.
 */
using System.Collections.ObjectModel;
using OxyPlot;
using ixmeDex.Biomech.Plot;

internal sealed class PlotVisibilityState
{
    private ObservableCollection<ViewItem> _Axes;
    private BoneMetric _Line;
    private int _XOffset;
    private PlotViewModel PlotVM;

    public PlotVisibilityState(PlotViewModel plotvm, BoneMetric line, int xOffset)
    {
        this.PlotVM = plotvm;

        SetSession(line);
        SetPlotIndex(xOffset);

        // The collection must exist before PopulateAxisSWT fills it.
        VisibilityItems = new ObservableCollection<ViewItem>();

        PopulateAxisSWT();
    }

    public ObservableCollection<ViewItem> VisibilityItems
    {
        get { return _Axes; }
        set { _Axes = value; }
    }

    public string Title
    {
        get { return (GetSession().Title + " " + GetSession().GetRecord().GetSymbol()); }
    }

    public BoneMetric GetSession()
    {
        return _Line;
    }

    public void SetSession(BoneMetric line)
    {
        _Line = line;
    }

    public int GetPlotIndex()
    {
        return _XOffset;
    }

    public void SetPlotIndex(int xOffset)
    {
        _XOffset = xOffset;
    }

    private void PopulateAxisSWT()
    {
        foreach (OxyPlot.Series.Series s in PlotVM.PlotRowsList[0].GetModel(GetSession().GetMetricType()).Series)
        {
            VisibilityItems.Add(new ViewItem(s.IsVisible, s.Title));
        }
    }

    /// <summary>
    /// Item i sets series i in each row, so every row's model must hold at least as many series as
    /// there are items, in the same order as the first row.
    /// </summary>
    public void ApplySeriesVisibility()
    {
        foreach (PlotViewRow r in PlotVM.PlotRowsList)
        {
            OxyPlot.PlotModel pmodel = r.GetModel(GetSession().GetMetricType());
            for (int i = 0; i < VisibilityItems.Count; i++)
            {
                pmodel.Series[i].IsVisible = VisibilityItems[i].IsVisible;
            }

            pmodel.InvalidatePlot(true);
        }
    }
}
