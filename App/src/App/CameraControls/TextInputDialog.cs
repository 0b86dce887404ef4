/*
 * Modal text prompt: EditText shows the dialog prefilled with a default, and returns the edited
 * text only if OK was pressed, otherwise the default unchanged.
 */
namespace App.CameraControls
{
    public sealed partial class TextInputDialog : System.Windows.Window
    {
        public TextInputDialog()
        {
            InitializeComponent();
        }

		public static string EditText(string defaultAnimationName)
		{
			var messageBox = new TextInputDialog();
			
			messageBox.InputBox.Text = defaultAnimationName;
			var result = messageBox.ShowDialog();
			if (result != null && result.Value)
				return messageBox.InputBox.Text;
			else
				return defaultAnimationName;
		}

		void DialogOKButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Setting DialogResult closes the window and makes ShowDialog return true.
			DialogResult = true;
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Selecting all before focusing lets typing replace the prefilled text.
			InputBox.SelectAll();
			InputBox.Focus();
		}
    }
}
