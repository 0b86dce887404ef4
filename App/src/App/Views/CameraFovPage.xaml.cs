/*
 * Edits an ActorEditorModel's camera field of view. The model-taking constructor stores the model
 * and also sets it as the DataContext, so the two repeat-button handlers change CameraFov on the
 * same object the XAML bindings display. Through IHostedContent, the page takes its display name
 * from StringTable, always allows navigation and activation, reports no parent page, and
 * ApplyFovMode writes PsEyeWide into the model.
 */
using System;
using System.Windows;

namespace App.Views
{
    /// <summary>
    /// CameraFovPage.xaml 的交互逻辑
    /// </summary>
    public sealed partial class CameraFovPage : ContentBase, IHostedContent
    {
        /// <summary>
        /// Set only by the internal constructor. The parameterless constructor leaves it null, and
        /// both button handlers and ApplyFovMode dereference it.
        /// </summary>
        private ActorEditorModel m_interimConfig;

        public CameraFovPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so InitializeComponent runs before the model is stored and bound.
        /// </summary>
        internal CameraFovPage(ActorEditorModel config)
            : this()
        {
            SetInterimConfig(config);
            DataContext = config;
        }

        internal ActorEditorModel GetViewModel()
        {
            return m_interimConfig;
        }

        private void SetInterimConfig(ActorEditorModel config)
        {
            m_interimConfig = config;
        }

        String IHostedContent.GetDisplayName()
        {
            return StringTable.pxg(1110999027);
        }

        bool IHostedContent.CanNavigate()
        {
            return true;
        }

        void IHostedContent.AddStateChangedHandler(EventHandler value)
        {
        }

        void IHostedContent.RemoveStateChangedHandler(EventHandler value)
        {
        }

        void IHostedContent.ApplyFovMode()
        {
            // Replaces any FovMode the model held, whatever CameraFov currently is.
            m_interimConfig.FovMode = dorvoVio.NewProjectWizard.FovMode.PsEyeWide;
        }

        IHostedContent IHostedContent.GetParentPage()
        {
            return null;
        }

        bool IHostedContent.CanActivate()
        {
            return true;
        }

        void IHostedContent.AddClosedHandler(EventHandler value)
        {
        }

        void IHostedContent.RemoveClosedHandler(EventHandler value)
        {
        }

        void IHostedContent.Deactivate()
        {
        }

        private void RepeatButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // Each Click lowers CameraFov by 0.1 with no lower bound here, for example 60.0
            // becomes 59.9.
            GetViewModel().CameraFov -= 0.1;
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the decrement handler on the same field, for example 59.9 becomes 60.0, with
            // no upper bound.
            m_interimConfig.CameraFov += 0.1;
        }
    }
}
