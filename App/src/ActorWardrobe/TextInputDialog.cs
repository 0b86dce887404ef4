using System.Windows;

namespace ActorWardrobe
{
	/// <summary>
	/// Implements a simple dialog with OK and Cancel buttons.
	/// </summary>
	public sealed partial class TextInputDialog : Window
	{
		public TextInputDialog()
		{
			this.InitializeComponent();
		}

		internal static bool Confirm(System.Windows.Window owner, string quest)
		{
			TextInputDialog dialog = new TextInputDialog();

			dialog.Owner = owner;
			dialog.textBox.Text = quest;

			var ret = dialog.ShowDialog();
			return ret == true;
		}

		void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
