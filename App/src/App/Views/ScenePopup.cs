/*
 * A user control that shows scene content in a popup. The constructor loads the markup, then gives
 * the popup the control's name scope, because popup content sits in a separate tree. While the
 * popup is open, it listens to the session's Scene and closes when one specific property changes.
 * It stops listening when the popup closes. A command binding from the markup also closes the
 * popup.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace App.Views
{
    public sealed class ScenePopup : UserControl, IComponentConnector
    {
        internal ContextPopupHost sceneHost;

        private Popup popup;

        private ScenePopupContent content;

        private bool contentLoaded;

        public ScenePopup()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, because the popup field is only assigned while
            // the markup is being connected.
            INameScope nameScope = NameScope.GetNameScope(this);
            NameScope.SetNameScope(this.popup, nameScope);
            this.popup.Opened += new EventHandler((sender, e) =>
            {
                MotionCaptureSession document = this.DataContext as MotionCaptureSession;
                if (document != null)
                {
                    // Subscribing on Opened and unsubscribing on Closed limits scene notifications
                    // to the time the popup is open. If DataContext is not a MotionCaptureSession,
                    // nothing is subscribed.
                    document.Scene.PropertyChanged += new PropertyChangedEventHandler(this.OnScenePropertyChanged);
                }
                // Moves keyboard focus into the popup content as soon as it opens.
                this.content.Focus();
            });
            this.popup.Closed += new EventHandler(this.OnPopupClosed);
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            MotionCaptureSession document = this.DataContext as MotionCaptureSession;
            if (document != null)
            {
                // A new delegate for the same method and instance compares equal to the one added
                // earlier, so this removes that subscription.
                document.Scene.PropertyChanged -= new PropertyChangedEventHandler(this.OnScenePropertyChanged);
            }
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other scene property are ignored.
            if (e.PropertyName == ResourceStrings4.GetString(-194567383))
            {
                this.popup.IsOpen = false;
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194583670), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        /// <summary>
        /// Binds the named instance method on this control to the given delegate type by
        /// reflection.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.sceneHost = (ContextPopupHost)target;
                    return;
                case 2:
                    this.popup = (Popup)target;
                    return;
                case 3:
                    ((CommandBinding)target).Executed += new ExecutedRoutedEventHandler((sender, e) =>
                    {
                        this.popup.IsOpen = false;
                    });
                    return;
                case 4:
                    this.content = (ScenePopupContent)target;
                    return;
                // Ids not listed above only set contentLoaded.
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
