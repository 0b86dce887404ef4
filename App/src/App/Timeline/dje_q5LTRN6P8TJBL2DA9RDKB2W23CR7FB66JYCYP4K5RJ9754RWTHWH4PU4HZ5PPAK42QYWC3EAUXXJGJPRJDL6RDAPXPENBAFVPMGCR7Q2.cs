/*
 * Checks an email typed into a text box after the text stops changing. A dispatcher timer ticks
 * every 0.25 s, and a value is validated only once it is the same on two ticks in a row.
 * Validation colours the border and message green or red and raises ValidStateChanged whenever the
 * valid flag flips. A grey placeholder fills the box while it is empty and is treated as no input.
 * The aba members expose the flag and let callers subscribe to its changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.Timeline
{
	internal sealed partial class dje_q5LTRN6P8TJBL2DA9RDKB2W23CR7FB66JYCYP4K5RJ9754RWTHWH4PU4HZ5PPAK42QYWC3EAUXXJGJPRJDL6RDAPXPENBAFVPMGCR7Q2_ejd : nl, aba
	{
		private readonly System.Windows.Threading.DispatcherTimer delayTimer;
		private string lastAnswer;
		private string lastChecked;
		private bool isValid;

		private event EventHandler ValidStateChanged;

		public dje_q5LTRN6P8TJBL2DA9RDKB2W23CR7FB66JYCYP4K5RJ9754RWTHWH4PU4HZ5PPAK42QYWC3EAUXXJGJPRJDL6RDAPXPENBAFVPMGCR7Q2_ejd()
		{
			this.InitializeComponent();

			// Idle priority runs the ticks only when the UI thread has nothing more urgent to do.
			this.delayTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(0.25), DispatcherPriority.SystemIdle, this.HandleDelayTickEvent, this.Dispatcher);
			this.delayTimer.Start();
		}

		private string GetEmail()
		{
			string email = emailTextBox.Text.Trim();
			// The placeholder, in any letter case, counts as no email.
			if (email.Equals(TextLookup.ijl(2146502324), StringComparison.InvariantCultureIgnoreCase))
				return string.Empty;

			return ra.fse(email);
		}

		private void OnOpenLink(object sender, RoutedEventArgs e)
		{
			string link;
			// A non-empty trimmed value is put in the box, and lastChecked is preset to it so the
			// direct call below validates it at once instead of waiting two ticks.
			if (iy.dnz(out link))
			{
				link = (link ?? string.Empty).Trim();
				if (!string.IsNullOrEmpty(link))
				{
					emailTextBox.Text = link;

					this.lastChecked = link;
					this.HandleDelayTickEvent(this, EventArgs.Empty);
				}
			}
		}

		private void OnOpenWebsite(object sender, RoutedEventArgs e)
		{
			WebsiteDialog.Launch(TextLookup.ijl(2146501826));
		}

		private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
		{
			// Focus clears the placeholder so the user types into an empty box in black.
			if (emailTextBox.Text == TextLookup.ijl(2146502324))
			{
				emailTextBox.Foreground = Brushes.Black;
				emailTextBox.Text = string.Empty;
			}
		}

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// Blank or whitespace-only text is replaced by the grey placeholder.
			if (emailTextBox.Text.Trim().Length == 0)
			{
				emailTextBox.Foreground = Brushes.DarkGray;
				emailTextBox.Text = TextLookup.ijl(2146502324);
			}
		}

		private void HandleDelayTickEvent(object sender, EventArgs e)
		{
			string email = emailTextBox.Text.Trim();
			if (email.Equals(TextLookup.ijl(2146502324), StringComparison.InvariantCultureIgnoreCase))
				email = string.Empty;

			// Text that was already validated is not checked again.
			if (email == this.lastAnswer)
				return;

			// Typing then pausing: the first tick only stores the new text in lastChecked, and the
			// next tick finds it unchanged and validates it. Any edit in between restarts the
			// wait.
			if (email != this.lastChecked)
			{
				this.lastChecked = email;
				return;
			}

			// Empty input returns before lastAnswer is set, so this branch repeats on every tick;
			// SetValidState ignores the unchanged value each time.
			if (email.Length == 0)
			{
				emailBorder.BorderBrush = Brushes.DarkGray;
				descriptionText.Visibility = Visibility.Hidden;
				this.SetValidState(false);
				return;
			}
			else
			{
				string argument = ra.fse(email);
				emailTextBox.Foreground = Brushes.Black;

				string parsed;
				ok license;
				// parsed supplies the message text for both the valid and the invalid case.
				if (ValidateEmail(argument, out parsed, out license))
				{
					emailBorder.BorderBrush = descriptionText.Foreground = Brushes.Green;
					descriptionText.Text = parsed;
					descriptionText.Visibility = Visibility.Visible;
					this.SetValidState(true);
				}
				else
				{
					emailBorder.BorderBrush = descriptionText.Foreground = Brushes.Red;
					descriptionText.Text = parsed;
					descriptionText.Visibility = Visibility.Visible;
					this.SetValidState(false);
				}
			}

			// Remembering the value keeps unchanged text from being validated on every tick.
			this.lastAnswer = email;
		}

		private bool GetIsValid()
		{
			return this.isValid;
		}

		private void SetValidState(bool value)
		{
			// The event is raised only when the flag actually changes.
			if (value == this.isValid)
				return;

			this.isValid = value;

			if (this.ValidStateChanged != null)
				this.ValidStateChanged(this, EventArgs.Empty);
		}

		ji aba.__n046dddae1e74c362c6677161()
		{
			return default(ji);
		}

		string aba.__nf11c4ebd468b38849a10a4bf()
		{
			return TextLookup.ijl(2146502231);
		}

		bool aba.__n53c18ddc2bd416a203b8b613()
		{
			return this.GetIsValid();
		}

		void aba.__nbb57624d3c51bec2fe633863(EventHandler handler)
		{
			this.ValidStateChanged += handler;
		}

		void aba.__n7bdf149522f596b222ae9b0c(EventHandler handler)
		{
			this.ValidStateChanged -= handler;
		}
	}
}
