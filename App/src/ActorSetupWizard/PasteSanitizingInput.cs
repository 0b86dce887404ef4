/*
 * A text input view that reports a satisfied state through IStatusSource once its text is
 * non-empty after four resource-defined substrings are removed. Keyboard paste and the paste link
 * both go through TryApplyText, which trims the clipboard text and replaces the box contents,
 * beeping when nothing usable arrives. Each text change recomputes the state. The label, the clone
 * and the info link are handled by a channel from ChannelFactory, with this instance as the first
 * argument.
 */
namespace ActorSetupWizard;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using zensaNix;

internal sealed partial class PasteSanitizingInput : ViewBase, IStatusSource
	{

		private readonly int _index;

		private bool _isSatisfied;

		private EventHandler _isSatisfiedChanged;

		public PasteSanitizingInput(int index)
		{
			_index = index;
			InitializeComponent();
			// The default paste is cancelled outright, so only string custom data from the pasted
			// object is used, and it replaces the whole box text instead of being inserted at the
			// caret.
			DataObject.AddPastingHandler(inputTextBox, delegate (object sender, DataObjectPastingEventArgs e)
			{
				e.Handled = true;
				e.CancelCommand();
				if (TryApplyText(() =>
				{
					ClipboardHelper.TryGetCustomData<string>(e.SourceDataObject, out var text);
					return text;
				}))
				{
					return;
				}
				Console.Beep();
			});
		}

		public static readonly string PlaceholderText = ResourceStrings4.GetString(-1721259319);

		private string GetSanitizedText()
		{
			return inputTextBox.Text.Replace(ResourceStrings4.GetString(-1721293842), string.Empty).Replace(ResourceStrings4.GetString(-1721285299), string.Empty).Replace(ResourceStrings4.GetString(-1721285234), string.Empty).Replace(ResourceStrings4.GetString(-1721285256), string.Empty);
		}

		private void OnInfoLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			var array = new object[3];
			array[0] = this;
			array[1] = sender;
			array[2] = e;
			var channel = ChannelFactory.GetChannel();
			var stream = ChannelFactory.GetStream();
			channel.Send(stream, "H[9tpIsr#Z", array);
		}

		private void OnPasteLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			e.Handled = true;
			if (TryApplyText(() =>
			{
				ClipboardHelper.TryGetText(out var text);
				return text;
			}))
			{
				return;
			}
			Console.Beep();
		}

		/// <summary>
		/// The provider runs once and null becomes empty. For example, " abc " sets the text to
		/// "abc" and returns true, while whitespace-only input leaves the box unchanged and returns
		/// false.
		/// </summary>
		private bool TryApplyText(Func<string> textProvider)
		{
			var text = (textProvider() ?? string.Empty).Trim();
			if (!string.IsNullOrEmpty(text))
			{
				inputTextBox.Text = text;

				return true;
			}

			return false;
		}

		private void OnInputTextChanged(object sender, TextChangedEventArgs e)
		{
			SetSatisfied(!string.IsNullOrEmpty(GetSanitizedText()));
		}

		private bool IsSatisfied()
		{
			return _isSatisfied;
		}

		/// <summary>
		/// Returning early on an equal value means subscribers are notified only on a real
		/// transition. The handler is copied to a local before the null check.
		/// </summary>
		private void SetSatisfied(bool value)
		{
			if (value == _isSatisfied)
			{
				return;
			}
			_isSatisfied = value;
			var handler = _isSatisfiedChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		StatusKind IStatusSource.GetContentView()
		{
			return default(StatusKind);
		}

		string IStatusSource.GetLabel()
		{
			var array = new object[1];
			array[0] = this;
			var result = (string)ChannelFactory.GetChannel().Request(ChannelFactory.GetStream(), "H[9rhIsqrX", array);

			return result;
		}

		void IStatusSource.FocusNextRelevantInputControl()
		{
			inputTextBox.Focus();
		}

		IStatusSource IStatusSource.Clone()
		{
			var array = new object[1];
			array[0] = this;
			var result = (IStatusSource)ChannelFactory.GetChannel().Request(ChannelFactory.GetStream(), "H[9t[IsqiU", array);

			return result;
		}

		bool IStatusSource.GetIsSatisfied()
		{
			return IsSatisfied();
		}

		void IStatusSource.AddIsSatisfiedChanged(EventHandler handler)
		{
			_isSatisfiedChanged += handler;
		}

		void IStatusSource.RemoveIsSatisfiedChanged(EventHandler handler)
		{
			_isSatisfiedChanged -= handler;
		}
	}
