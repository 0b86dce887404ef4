/*
 * Each static method packs its arguments into an object array and passes them, with a string key,
 * to gj.cts().bro. AskQuestion and ResolvePath cast the returned object to bool and string.
 */
using System.Windows;

namespace ClipEditor.Views
{
	internal sealed partial class MessageWindow : Window
		{
			private string documentPath;

			public static void ShowMessage(Window owner, string message)
			{
				gj.cts().bro(gj.ctt(), "B[:mHF`hnP", new object[] { owner, message }, null, null);
			}

			public static void OpenDocument(string path)
			{
				gj.cts().bro(gj.ctt(), "#I&DrF`hnP", new object[] { path }, null, null);
			}

			public static bool AskQuestion(Window owner, string message)
			{
				return (bool)gj.cts().bro(gj.ctt(), "0r0#;F`hnP", new object[] { owner, message }, null, null);
			}

			private static string ResolvePath(string fileName)
			{
				return (string)gj.cts().bro(gj.ctt(), "W18'UF`hnP", new object[] { fileName }, null, null);
			}

			/// <summary>
			/// Clicking open passes the window's documentPath field to OpenDocument.
			/// </summary>
			private void OnOpenClick(object sender, System.Windows.RoutedEventArgs e)
			{
				OpenDocument(documentPath);
			}

		}
}
