/*
 * A WPF panel for entering custom text that shows a gray placeholder while the box is empty. A
 * paste menu fills the box from the clipboard. A quarter-second timer, also called directly after
 * a paste, hands the panel to a runner that executes code from an embedded stream. That runner
 * also supplies the source file name, the context-menu setup and the next loader for
 * IClipboardSource. Two hyperlinks open the link text, with a string-table prefix, through
 * Process.Start, and show the session log for this panel's context id.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using zensaNix;

namespace App.CameraControls
{
	/// <summary>
	/// Interaction logic for ClipboardTextPanel.xaml
	/// </summary>
	internal sealed partial class ClipboardTextPanel : ViewBase, IClipboardSource
	{
		/// <summary>
		/// String-table key of the placeholder text, which the focus handlers compare against and
		/// restore.
		/// </summary>
		private const int CustomContentTextBoxPlaceholderKey = 563235188;

		private readonly DispatcherTimer refreshTimer;
		private readonly int contextId;

		public ClipboardTextPanel(int id)
		{
			contextId = id;
			InitializeComponent();
			// Starts immediately at SystemIdle priority on this panel's dispatcher, so the check
			// repeats while the UI is otherwise idle.
			refreshTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.25), DispatcherPriority.SystemIdle, CheckCustomContentTextBoxHeight, Dispatcher);
			refreshTimer.Start();
		}

		private void MIcPasteFromClipBoard_Click(object sender, RoutedEventArgs e)
		{
			if (ClipboardHelper.TryGetText(out string clipboardRaw))
			{
				// Null text becomes empty and whitespace is trimmed, and an empty result leaves
				// the box unchanged.
				string content = (clipboardRaw ?? String.Empty).Trim();
				if (!String.IsNullOrEmpty(content))
				{
					PathTextBox.Text = content;
					PathTextBox.Foreground = Brushes.Black;
					CheckCustomContentTextBoxHeight(this, EventArgs.Empty);
				}
			}
		}

		private void CustomContentTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// Clears the box only while it still holds the placeholder, so text the user typed is
			// kept on refocus.
			if (PathTextBox.Text == StringTable.GetString(CustomContentTextBoxPlaceholderKey))
			{
				PathTextBox.Foreground = Brushes.Black;
				PathTextBox.Text = "";
			}
		}

		private void CustomContentTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Whitespace-only text counts as empty and is replaced by the gray placeholder.
			if (PathTextBox.Text.Trim().Length == 0)
			{
				PathTextBox.Foreground = Brushes.DarkGray;
				PathTextBox.Text = StringTable.GetString(CustomContentTextBoxPlaceholderKey);
			}
		}

		private void CheckCustomContentTextBoxHeight(object sender, EventArgs e)
		{
			object[] paramsArray = new object[] { this, sender, e };
			EmbeddedResources.GetRunner().Execute(EmbeddedResources.GetCodeStream(), "M3C:l7n,p8", paramsArray);
		}

		private void OpenInBrowserHyperlink_Click(object sender, RoutedEventArgs e)
		{
			string linkText = LinkTextBlock.Text;
			if (!String.IsNullOrWhiteSpace(linkText))
			{
				Process.Start(StringTable.GetString(563235314) + linkText);
			}
		}

		private void ShowLogHyperlink_Click(object sender, RoutedEventArgs e)
		{
			SessionLog.Show(StringTable.GetString(563222297), contextId);
		}

		#region IClipboardSource Members

		DefaultToken IClipboardSource.GetDefaultToken()
		{
			return default(DefaultToken);
		}

		string IClipboardSource.GetSourceFileName()
		{
			object[] paramsArray = new object[] { this };
			return (string)EmbeddedResources.GetRunner().Evaluate(EmbeddedResources.GetCodeStream(), "", paramsArray);
		}

		void IClipboardSource.SetupContextMenus()
		{
			object[] paramsArray = new object[] { this };
			EmbeddedResources.GetRunner().Execute(EmbeddedResources.GetCodeStream(), "kb1@/7n,p8", paramsArray);
		}

		IClipboardSource IClipboardSource.GetNextLoader()
		{
			object[] paramsArray = new object[] { this };
			return (IClipboardSource)EmbeddedResources.GetRunner().Evaluate(EmbeddedResources.GetCodeStream(), "", paramsArray);
		}

		bool IClipboardSource.IsLoaded()
		{
			return true;
		}

		void IClipboardSource.SetupChangeHandlers(EventHandler changeHandler)
		{
		}

		void IClipboardSource.RemoveChangeHandlers(EventHandler changeHandler)
		{
		}

		#endregion
	}
}
