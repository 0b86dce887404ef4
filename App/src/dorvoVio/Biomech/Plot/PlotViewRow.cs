/*
 * Groups the plot models shown for one bone into a row. It keeps a parallel list of metric types,
 * so a model can be found by its metric or by its position.
 */
using System.Collections.Generic;
using OxyPlot;
namespace dorvoVio.Biomech.Plot
{
    class PlotViewRow
    {
        public PlotViewRow(string aBoneName, PlotViewModel parent)
        {
            ParentModel = parent;
            // Names longer than 25 characters are cut to their first 25. A null name throws.
            BoneName = aBoneName.Length <= 25 ? aBoneName : aBoneName.Substring(0, 25);
            Models = new List<PlotModel>();
            metricTypes = new List<BoneMetric.BoneMetricType>();
        }

        /// <summary>
        /// Matches Models by index; AddPlotModel appends to both lists together.
        /// </summary>
        private List<BoneMetric.BoneMetricType> metricTypes;

        public List<PlotModel> Models
        {
            get;
            private set;
        }

        public string BoneName
        {
            get;
            private set;
        }

        public PlotViewModel ParentModel
        {
            get;
            private set;
        }

        public void AddPlotModel(BoneMetric metric, PlotModel model)
        {
            metricTypes.Add(metric.GetMetricType());
            Models.Add(model);
        }

        public PlotModel GetModel(BoneMetric.BoneMetricType type)
        {
            // IndexOf returns the first match, so a duplicate metric type resolves to the model
            // added earliest.
            var typeIndex = metricTypes.IndexOf(type);
            if (typeIndex < 0)
                return null;
            return Models[typeIndex];
        }

        public PlotModel GetModelByIndex(int index)
        {
            // Indexes at or past the end return null instead of throwing.
            if (index >= Models.Count)
                return null;
            return Models[index];
        }
    }
}
