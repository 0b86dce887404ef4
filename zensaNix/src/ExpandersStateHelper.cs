using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;


namespace zensaNix
{
    /// <summary>
    /// Collapses the Expanders of the other groups when an Expander is toggled and
    /// no other Expander of its own group is expanded, and restores their previous
    /// state afterwards. Usage:
    /// 
    /// 0) Declare the helper: ExpandersStateHelper expandersHelper;
    /// 1) Register every Expander <code>expandersHelper.Register(myExpander, #);</code>
    /// where # is an arbitrary integer group ID.
    /// 2) Create a method like <code>void ToggleExpander(object sender, EventArgs ea) { expandersHelper.ToggleExpander(sender as Expander); }</code>
    /// 3) In XAML set the handler for every helper-controlled Expander:
    /// <c>&lt;Expander Name=”myExpander1” Expanded=”ToggleExpander” ... /></c>.
    /// </summary>
    public class ExpandersStateHelper
    {
        /// <summary>
        /// An Expander State Memory class.
        /// </summary>
        private class ExpanderState
        {
            public Expander Expander { get; set; }
            public int ExpanderGroup { get; set; }
            public bool WasExpanded { get; set; }

            /// <summary>
            /// The initial state is read at registration, so registering before the visual state is
            /// final records the wrong value.
            /// </summary>
            public ExpanderState(Expander anExpander, int expanderGroupVal)
            {
                Expander = anExpander;
                ExpanderGroup = expanderGroupVal;
                WasExpanded = anExpander.IsExpanded;
            }

            /// <summary>
            /// Save and collapse or restore the Expander state.
            /// </summary>
            public void ChangeState(bool collapse)
            {
                if (collapse)
                    Collapse();
                else
                    RestoreState();
            }

            private void Collapse()
            {
                // The state is saved before collapsing so that RestoreState can reopen only those
                // that were open.
                WasExpanded = Expander.IsExpanded;
                Expander.IsExpanded = false;
            }

            private void RestoreState()
            {
                Expander.IsExpanded = WasExpanded;
            }
        }

        private readonly List<ExpanderState> expandersState;
        /// <summary>
        /// Setting IsExpanded on other Expanders raises their Expanded handlers, which call back
        /// into ToggleExpander. This flag makes those nested calls return at once.
        /// </summary>
        private bool toggleInProcess; //method re-entry protection

        public ExpandersStateHelper()
        {
            toggleInProcess = false;
            expandersState = new List<ExpanderState>();
        }

        public void Register(Expander expander, int group)
        {
            expandersState.Add(new ExpanderState(expander, group));
        }


        public void ToggleExpander(Expander expander)
        {
            if (expander == null || toggleInProcess)
                return;

            //Get expander group index
            toggleInProcess = true;
            // First throws if the expander was never registered, and toggleInProcess then stays
            // true, which blocks every later toggle.
            var expanderGroup = expandersState.First(es => es.Expander == expander).ExpanderGroup;
            
            //check that no other expander of the group is expanded
            if (!expandersState.Any(es => es.ExpanderGroup == expanderGroup
                    && es.Expander != expander && es.Expander.IsExpanded))
                foreach (var state in expandersState.Where(es => es.ExpanderGroup != expanderGroup))
                    state.ChangeState(expander.IsExpanded);

            toggleInProcess = false;
        }
    }
}
