/*
 * A user control that hides itself when a button inside its loaded markup is clicked.
 * InitializeComponent loads the markup once, and the style connector wires that button's Click to
 * OnCloseClick.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Views
{
    public sealed class DismissableBanner : UserControl, IComponentConnector, IStyleConnector
    {
        private bool contentLoaded;

        public DismissableBanner()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the banner also gives up its layout space. Nothing in
        /// this class makes it visible again.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194576933), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            // Only connection id 1 is wired. Any other id passed here is ignored.
            if (connectionId == 1)
            {
                ((Button)target).Click += new RoutedEventHandler(this.OnCloseClick);
            }
        }
    }
}
