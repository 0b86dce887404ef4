using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using zensaNix;
using zalleLixMath;

namespace App.Views
{
	internal sealed partial class PasteSanitizerPage : HelpPanel, IItemSource
	{
		private readonly int index;

		private bool isValid;

		private EventHandler validChanged;

		public PasteSanitizerPage(int index)
		{
			this.index = index;
			InitializeComponent();
			DataObject.AddPastingHandler(inputTextBox, delegate(object sender, DataObjectPastingEventArgs e)
			{
				e.Handled = true;
				e.CancelCommand();
				if (!this.SetText(delegate
				{
					string text;
					ClipboardHelper.TryGetCustomData<string>(e.SourceDataObject, out text);
					return text;
				}))
				{
					Console.Beep();
				}
			});
		}

		public static readonly string ResourceKey = ResourceStrings4.GetString(-194522279);

		private string GetContent()
		{
			return this.inputTextBox.Text.Replace(ResourceStrings4.GetString(-194553258), "").Replace(ResourceStrings4.GetString(-194560905), "").Replace(ResourceStrings4.GetString(-194560952), "").Replace(ResourceStrings4.GetString(-194560838), "");
		}

		private void OnHelpLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "7'sD3Yd(K+", new object[] { this, sender, e });
		}

		private void OnPasteLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			e.Handled = true;
			if (!this.SetText(delegate
			{
				string text;
				ClipboardHelper.TryGetText(out text);
				return text;
			}))
			{
				Console.Beep();
			}
		}

		private bool SetText(Func<string> getText)
		{
			string text = (getText() ?? string.Empty).Trim();
			if (!string.IsNullOrEmpty(text))
			{
				this.inputTextBox.Text = text;
				return true;
			}
			return false;
		}

		private void OnInputTextChanged(object sender, TextChangedEventArgs e)
		{
			this.RaiseValidChanged(!string.IsNullOrEmpty(this.GetContent()));
		}

		private bool GetIsValid()
		{
			return this.isValid;
		}

		bool IItemSource.IsRunning()
		{
			return this.GetIsValid();
		}

		private void RaiseValidChanged(bool value)
		{
			if (value != this.isValid)
			{
				this.isValid = value;
				if (this.validChanged != null)
				{
					this.validChanged(this, EventArgs.Empty);
				}
			}
		}

		IRootContent IItemSource.GetItemInfo()
		{
			return default(IRootContent);
		}

		void IItemSource.Start()
		{
			this.inputTextBox.Focus();
		}

		IItemSource IItemSource.Duplicate()
		{
			return this;
		}

		string IItemSource.GetItemName()
		{
			return this.GetContent();
		}

		void IItemSource.AddFinished(EventHandler handler)
		{
			this.validChanged += handler;
		}

		void IItemSource.RemoveFinished(EventHandler handler)
		{
			this.validChanged -= handler;
		}
	}
}
