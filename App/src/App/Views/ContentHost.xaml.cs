/*
 * Keeps one content element and one EditorSession. When SceneControl raises its scene request, it
 * fills the event arguments from both: abcx gets the content, and Scene gets the session's Scene.
 */
namespace App.Views
{
    using System;
    using System.Windows;

    public sealed partial class ContentHost : System.Windows.Controls.UserControl
    {
        private FrameworkElement content;
        private EditorSession viewModel;

        public ContentHost()
        {
            this.InitializeComponent();
            // The handler is attached once, in the constructor. Scene requests may therefore come
            // before SetViewModel has been called.
            this.SceneControl.abcg(new EventHandler<ChangeNotifyingControl.SceneEventArgs>(this.OnSceneRequested));
        }

        public FrameworkElement GetContent() =>
            this.content;

        public void SetContent(FrameworkElement element)
        {
            this.content = element;
        }

        public EditorSession GetViewModel() =>
            this.viewModel;

        public void SetViewModel(EditorSession session)
        {
            this.viewModel = session;
        }

        private void OnSceneRequested(object sender, ChangeNotifyingControl.SceneEventArgs e)
        {
            // The session is used here with no null check. A session must be set before the first
            // request. The call to lpe runs before Scene is read.
            this.GetViewModel().lpe();
            e.abcx(this.GetContent());
            e.Scene = this.GetViewModel().Scene;
        }
    }
}
