/*
 * A wizard step that lets the user choose between quick and expert setup. The constructor loads
 * the markup, whose connector callback fills the three control fields. GetNextStep then reads the
 * expert radio button to pick the next page and passes on the stored index. The title and the
 * apply action are delegated to an invoker from ResourceLoader2, and the step never blocks
 * navigation or raises change events.
 */
namespace App.Timeline
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    internal sealed class ModeSelectionPage : IStepView, IComponentConnector, IWizardStep
    {
        /// <summary>
        /// Position value handed unchanged to whichever setup page comes next.
        /// </summary>
        private readonly int index;

        internal TextBox NameTextBox;

        internal RadioButton QuickModeRadio;

        internal RadioButton ExpertModeRadio;

        private bool contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeSelectionPage"/> class.
        /// </summary>
        public ModeSelectionPage(int index)
        {
            this.index = index;
            // Must run before GetNextStep, since ExpertModeRadio is only set when the markup
            // connects it.
            this.InitializeComponent();
        }

        StepResult IWizardStep.GetResult()
        {
            return StepResult.None;
        }

        string IWizardStep.GetTitle()
        {
            ResourceInvoker invoker = ResourceLoader2.GetInvoker();
            Stream stream = ResourceLoader2.GetStream();
            // Passes this page as the only argument and casts the invoker's return value to the
            // title string.
            return (string)invoker.Invoke(stream, "=lFOJG'A+R", new object[] { this }, null, null);
        }

        void IWizardStep.Apply()
        {
            ResourceInvoker invoker = ResourceLoader2.GetInvoker();
            Stream stream = ResourceLoader2.GetStream();
            invoker.Invoke(stream, "(@H?iG'A+R", new object[] { this }, null, null);
        }

        IWizardStep IWizardStep.GetNextStep()
        {
            bool? valueOrDefault = this.ExpertModeRadio.IsChecked;
            // A null IsChecked counts as unchecked, so only an explicit true chooses expert setup.
            if (valueOrDefault.GetValueOrDefault() == true && valueOrDefault.HasValue)
            {
                return new ExpertSetupPage(this.index);
            }
            else
            {
                return new QuickSetupPage(this.index);
            }
        }

        bool IWizardStep.CanGoNext()
        {
            // No validation: the user can always move on, even with NameTextBox empty.
            return true;
        }

        /// <summary>
        /// Empty, so handlers are ignored and no change is ever reported.
        /// </summary>
        void IWizardStep.SubscribeChanged(EventHandler handler)
        {
        }

        void IWizardStep.UnsubscribeChanged(EventHandler handler)
        {
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri d = new Uri(StringTable.Get(478264126), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, d);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 1 to 3 match the named controls in the markup.
            switch (connectionId)
            {
                case 1:
                    this.NameTextBox = (TextBox)target;
                    return;
                case 2:
                    this.QuickModeRadio = (RadioButton)target;
                    return;
                case 3:
                    this.ExpertModeRadio = (RadioButton)target;
                    return;
            }
            // Any other id marks the content as loaded, so later InitializeComponent calls return
            // early.
            this.contentLoaded = true;
        }
    }
}
