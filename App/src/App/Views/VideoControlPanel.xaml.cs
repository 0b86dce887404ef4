/*
 * Forwards its DataContext, as an EditorSession, and its content element to the embedded
 * ContentHost. Two buttons call lmn(true) or lmw(true) on the session, but only when a session
 * exists, is not processing and has a video open. An ApplicationException from either call is
 * shown in a dialog, with ErrorMessages.imc() as the caption and the exception's message as the
 * text.
 */
namespace App.Views
{
    using System;
    using System.Windows;

    public sealed partial class VideoControlPanel : System.Windows.Controls.UserControl
    {
        public VideoControlPanel()
        {
            this.InitializeComponent();
        }

        private EditorSession GetSession() =>
            ((EditorSession) this.DataContext);

        public FrameworkElement GetContentElement() =>
            this.ContentHost.GetContent();

        public void SetContentElement(FrameworkElement element)
        {
            this.ContentHost.SetContent(element);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This keeps the host's session in step with this panel, so scene requests read the
            // current session. Clearing the DataContext passes null on.
            this.ContentHost.SetViewModel(GetSession());
        }

        private void OnPrimaryActionClick(object sender, RoutedEventArgs e)
        {
            // The null check comes first, and short-circuiting stops the property reads on a null
            // session.
            if ((((this.GetSession() != null) && !this.GetSession().IsProcessing) && this.GetSession().IsVideoOpen) ? true : false)
            {
                try
                {
                    this.GetSession().lmn(true);
                }
                catch (ApplicationException exception1)
                {
                    // Only ApplicationException is caught and shown. Other exceptions pass on to
                    // the caller.
                    ApplicationException exception = exception1;
                    Window window = Window.GetWindow(this);
                    string caption = ErrorMessages.imc();
                    string message = exception.Message;
                    DialogService.xxi(window, caption, message);
                }
            }
        }

        private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
        {
            // The same three conditions as the primary action guard this call.
            if ((this.GetSession() != null) && !this.GetSession().IsProcessing && this.GetSession().IsVideoOpen)
            {
                try
                {
                    this.GetSession().lmw(true);
                }
                catch (ApplicationException exception1)
                {
                    ApplicationException exception = exception1;
                    Window window = Window.GetWindow(this);
                    string caption = ErrorMessages.imc();
                    string message = exception.Message;
                    DialogService.xxi(window, caption, message);
                }
            }
        }
    }
}
