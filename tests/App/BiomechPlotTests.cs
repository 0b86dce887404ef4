using evveTix.CharacterAnimation;
using ixmeDex.Biomech.Plot;
using OxyPlot.Series;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The biomech plot window's view model: a row per bone, a plot per vector metric, a series
    /// per component over the channel's frames.
    /// </summary>
    public class BiomechPlotTests
    {
        private static BoneChannelList Bone(string name, float offset)
        {
            var list = new BoneChannelList(new Bone3D(new Character3D(), name));
            var coordinate = new BoneChannel(name, new BoneMetric(BoneMetric.BoneMetricType.Coordinate), 10, 12);
            for (int frame = 0; frame < 3; frame++)
                coordinate[1][frame] = offset + frame;
            list.Add(coordinate);
            list.Add(new BoneChannel(name, new BoneMetric(BoneMetric.BoneMetricType.Quaternion), 10, 12));
            list.Add(new BoneChannel(name, new BoneMetric(BoneMetric.BoneMetricType.Velocity), 10, 11));
            return list;
        }

        [Fact]
        public void EachBoneGetsAPlotPerVectorMetric()
        {
            var model = new PlotViewModel(new[] { Bone("Hip", 0f), Bone("Knee", 5f) }, 11);

            Assert.Equal(new[] { "Hip", "Knee" }, new[] { model.PlotRowsList[0].BoneName, model.PlotRowsList[1].BoneName });
            Assert.Equal(new[] { 0, 2 }, new[] { model.ColumnOptions[0].GetPlotIndex(), model.ColumnOptions[1].GetPlotIndex() });
            Assert.Equal(BoneMetric.BoneMetricType.Velocity, model.GetMetricTypeByIndex(2));
            Assert.Null(model.PlotRowsList[1].GetModel(BoneMetric.BoneMetricType.Quaternion));

            var y = (LineSeries)model.PlotRowsList[1].GetModel(BoneMetric.BoneMetricType.Coordinate).Series[1];
            Assert.Equal(new[] { 10.0, 11.0, 12.0 }, y.Points.ConvertAll(p => p.X));
            Assert.Equal(new[] { 5.0, 6.0, 7.0 }, y.Points.ConvertAll(p => p.Y));
            Assert.Equal(2, ((LineSeries)model.PlotRowsList[0].GetModel(BoneMetric.BoneMetricType.Velocity).Series[0]).Points.Count);
        }

        [Fact]
        public void HidingAComponentHidesItInEveryRow()
        {
            var model = new PlotViewModel(new[] { Bone("Hip", 0f), null, Bone("Knee", 5f) }, 10);
            var option = model.ColumnOptions[0];

            option.VisibilityItems[2].IsVisible = false;
            option.ApplySeriesVisibility();

            Assert.Equal(2, model.PlotRowsList.Count);
            foreach (var row in model.PlotRowsList)
            {
                var series = row.GetModel(BoneMetric.BoneMetricType.Coordinate).Series;
                Assert.True(series[0].IsVisible);
                Assert.False(series[2].IsVisible);
            }
        }
    }
}
