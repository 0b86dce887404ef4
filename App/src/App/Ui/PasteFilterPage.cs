/*
 * Hosts a single text box on a page: pasted or clipboard text replaces the box's whole content,
 * and each edit recomputes whether the page is valid. The constructor intercepts pastes into the
 * box and sends them through UpdateHyperlinkUrl, as does the hyperlink wired as connection 3,
 * which reads the clipboard; an empty result beeps instead. On TextChanged, four looked-up
 * substrings are stripped and the page counts as valid when anything remains, with
 * ValidationChanged raised only on a real change. InitializeComponent must run before the pasting
 * handler is added, because Connect is what assigns InputTextBox.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace App.Ui
{
	sealed class PasteFilterPage : PageBase, System.Windows.Markup.IComponentConnector, IPageHost
	{
		readonly int _deviceNumber;
		internal TextBox InputTextBox;
		bool _contentLoaded;
		EventHandler ValidationChanged;

		public static readonly string PasteHint = LookupStrings.fys(-1053658294);

		public PasteFilterPage(int deviceNumber)
		{
			_deviceNumber = deviceNumber;
			InitializeComponent();
			// Marking the paste handled and cancelling its command stops the default insert at the
			// caret, so the trimmed clipboard text replaces the whole box instead.
			DataObject.AddPastingHandler(InputTextBox, (sender, e) =>
			{
				e.Handled = true;
				e.CancelCommand();
				if (!UpdateHyperlinkUrl(() =>
				{
					string text;
					ClipboardHelper.mqz<string>(e.SourceDataObject, out text);
					return text;
				}))
					Console.Beep();
			});
		}

		string UrlActual
		{
			get
			{
				// Every occurrence of each of four looked-up strings is removed, and the result,
				// not the raw text, decides validity, so text made only of those strings counts as
				// empty.
				var trimmed = InputTextBox.Text.Replace(LookupStrings.fys(-1053634557), string.Empty).Replace(LookupStrings.fys(-1053625441), string.Empty).Replace(LookupStrings.fys(-1053625449), string.Empty).Replace(LookupStrings.fys(-1053622567), string.Empty);
				return trimmed;
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "fq:u29heDZ", new object[] { this, sender, e }, null, null);
		}

		bool UpdateHyperlinkUrl(Func<string> generator)
		{
			// A null from the generator becomes empty; for example "  abc \n" sets the box to
			// "abc" and returns true, while whitespace-only text leaves the box unchanged and
			// returns false.
			string url = (generator() ?? string.Empty).Trim();
			if (!string.IsNullOrEmpty(url))
			{
				InputTextBox.Text = url;
				return true;
			}
			return false;
		}

		bool _isValid;

		bool IPageHost.__ne1c13f009c0ed944ff008730()
		{
			return _isValid;
		}

		void SetIsValid(bool value)
		{
			// Comparing first means listeners hear only real transitions, not every keystroke.
			if (value != _isValid)
			{
				_isValid = value;
				if (ValidationChanged != null)
					ValidationChanged(this, EventArgs.Empty);
			}
		}

		void IPageHost.__na1aec2f065f897e39acfaa7b(EventHandler value)
		{
			ValidationChanged += value;
		}

		void IPageHost.__na51e57cc10e1730d79a7613e(EventHandler value)
		{
			ValidationChanged -= value;
		}

		PageState IPageHost.__n8e7214e86604d3936ab9eb78()
		{
			return default(PageState);
		}

		string IPageHost.__n7b8b54c2bc99ac3735ba68da()
		{
			return (string)ResourceAccess.fos().ckv(ResourceAccess.fot(), "'Tu*^9heDZ", new object[] { this }, null, null);
		}

		IPageHost IPageHost.__n2fbf8f446c09d3852cb9d0cf()
		{
			return (IPageHost)ResourceAccess.fos().ckv(ResourceAccess.fot(), "WkM,!9heDZ", new object[] { this }, null, null);
		}

		void IPageHost.__nc28804425741e2f98ca434c3()
		{
			InputTextBox.Focus();
		}

		void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			SetIsValid(!string.IsNullOrEmpty(UrlActual));
		}

		static string GetClipboardText()
		{
			string text;
			ClipboardHelper.mqv(out text);
			return text;
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			var uri = new Uri(LookupStrings.fys(-1053668464), UriKind.Relative);
			System.Windows.Application.LoadComponent(this, uri);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((Hyperlink)target).RequestNavigate += Hyperlink_RequestNavigate;
					return;
				case 2:
					((Hyperlink)target).RequestNavigate += bmx;
					return;
				case 3:
					((Hyperlink)target).RequestNavigate += (sender, e) =>
					{
						e.Handled = true;
						if (!UpdateHyperlinkUrl(GetClipboardText))
							Console.Beep();
					};
					return;
				case 4:
					InputTextBox = (TextBox)target;
					InputTextBox.TextChanged += InputTextBox_TextChanged;
					return;
			}
			_contentLoaded = true;
		}
	}
}
