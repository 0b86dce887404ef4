/*
 * Code-behind for a plot host view that holds a PlotViewModel; the internal constructor stores it
 * both in the field that GetPlotModel returns and as the DataContext. The IPlotHost members are
 * implemented explicitly: a fixed debug name from StringLookup, debug data hidden, the parent
 * shown, and event accessors and hooks that do nothing. The Parent getter first runs
 * ResolveParent, which hands this view to the script host, and then returns m_parent.
 */
#region using
using System;

#endregion using

namespace ActorWardrobe
{
    public sealed partial class CalibrationPageView : PlotHostBase, IPlotHost
    {
        private PlotViewModel m_model;
        private IPlotHost m_parent;

        #region public CalibrationPageView()
        public CalibrationPageView()
        {
            InitializeComponent();
        }
        #endregion CalibrationPageView
        #region internal CalibrationPageView(PlotViewModel model)
        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent runs before the model is
        /// stored.
        /// </summary>
        internal CalibrationPageView(PlotViewModel model)
            : this()
        {
            PlotViewModel editor = null;

            SetModel(model);
            editor = model;
            DataContext = editor;
        }

        #endregion internal CalibrationPageView(PlotViewModel model);
        #region internal PlotViewModel GetPlotModel()
        internal PlotViewModel GetPlotModel()
        {
            return m_model;
        }
        #endregion internal PlotViewModel GetPlotModel();
        private void SetModel(PlotViewModel model)
        {
            m_model = model;
        }

        string IPlotHost.DebugName { get { return StringLookup.Get(-2113622295); } }
        bool IPlotHost.DebugShowData { get { return false;  } }
        /// <summary>
        /// Adding and removing do nothing, so handlers attached to these events are never called.
        /// </summary>
        event EventHandler IPlotHost.DebugNameChanged { add { } remove { } }
        void IPlotHost.AfterDebugNameChanged() { }
        IPlotHost IPlotHost.Parent { get { ResolveParent(); return m_parent; } }
        bool IPlotHost.DebugShowParent { get { return true; } }
        event EventHandler IPlotHost.ParentChanged { add { } remove { } }
        void IPlotHost.AfterParentSet() { }

        private void ResolveParent()
        {
            ScriptResources.GetHost().Run(ScriptResources.GetStream(), "%LAi)Unsrd", new object[] { this });
        }
    }
}
