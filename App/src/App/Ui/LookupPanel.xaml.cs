using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.Ui
{
	/// <summary>
    /// User name textbox control.
	/// </summary>
    sealed partial class LookupPanel:
        PageBase, IPageHost
	{
        /// <summary>
        /// Timer to periodically validate user name.
        /// </summary>
        private readonly DispatcherTimer validationTimer;

        /// <summary>
        /// User index.
        /// </summary>
        private readonly int userIndex;

        /// <summary>
        /// User name successfully validated.
        /// </summary>
        private string validatedName;

        /// <summary>
        /// Edit box user name.
        /// </summary>
        private string editedName;

        /// <summary>
        /// User name is valid flag.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// User name is valid event.
        /// </summary>
        private EventHandler validChanged;

        /// <summary>
        /// Construct control.
        /// </summary>
        public LookupPanel(int index)
        {
            userIndex = index;
            this.InitializeComponent();

            // SystemIdle priority runs ticks only when the dispatcher has nothing else pending,
            // and ticks come at least 0.25 s apart.
            validationTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.25), DispatcherPriority.SystemIdle, OnValidationTimer, this.Dispatcher);
            validationTimer.Start();
        }

        /// <summary>
        /// Resolves the entered user name.
        /// </summary>
        private string GetEnteredName()
        {
            string user = InputBox.Text.Trim();
            // The placeholder shown in an empty box is treated as no name at all.
            if (user.Equals(LookupStrings.fys(-1053668760), StringComparison.InvariantCultureIgnoreCase))
                return string.Empty;

            ValueResolver profile = ResolverFactory.fjh(userIndex);
            return profile.__nf7e5c8c64c0aabd7e08907ac().lel(user);
        }

        /// <summary>
        /// Paste link click handler.
        /// </summary>
        void OnPasteClick(object sender, 
            RoutedEventArgs e)
        {
            string user;
            if (ClipboardHelper.mqv(out user))
            {
                user = (user ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(user))
                {
                    InputBox.Text = user;
                    editedName = user;
                    // Setting editedName first lets this direct call pass the stability check and
                    // validate at once instead of a tick later.
                    OnValidationTimer(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Text box got focus.
        /// </summary>
        void OnInputGotFocus(object sender, 
            RoutedEventArgs e)
        {
            // Focus clears the placeholder and restores the normal text colour.
            if (InputBox.Text == LookupStrings.fys(-1053668760))
            {
                InputBox.Foreground = System.Windows.Media.Brushes.Black;
                InputBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Text box lost focus handler.
        /// </summary>
        void OnInputLostFocus(object sender, 
            RoutedEventArgs e)
        {
            // On leaving focus, whitespace-only text is replaced by the gray placeholder.
            if (InputBox.Text.Trim().Length == 0)
            {
                InputBox.Foreground = System.Windows.Media.Brushes.DarkGray;
                InputBox.Text = LookupStrings.fys(-1053668760);
            }
        }

		/// <summary>
		/// Timer event handler validates the entered user name.
		/// </summary>
        void OnValidationTimer(object sender, 
			EventArgs e)
		{
            string user = InputBox.Text.Trim();
            // The placeholder counts as empty input here as in GetEnteredName, so both checks must
            // stay in step.
            if (user.Equals(LookupStrings.fys(-1053668760), StringComparison.InvariantCultureIgnoreCase))
                user = string.Empty;

            // validatedName starts null, so empty text at startup is recorded on the first tick
            // and cleared on the second, then skipped.
            if (user == validatedName)
                return;
            // Text must stay unchanged across two consecutive ticks before it is validated, so
            // continuous typing is never checked mid-word.
            if (user != editedName)
            {
                editedName = user;
                // let it hit timer handler to guarantee previous text update completion
				return;
			}

            // Empty input marks the name invalid without calling the resolver.
            if (user.Length == 0)
            {
                InputBorder.BorderBrush = System.Windows.Media.Brushes.DarkGray;
                StatusText.Visibility = Visibility.Hidden;
                SetValid(false);
                validatedName = user;
                return;
            }

            ValueResolver profile = ResolverFactory.fjh(userIndex);
            string userxml = profile.__nf7e5c8c64c0aabd7e08907ac().lel(user);
            InputBox.Foreground = System.Windows.Media.Brushes.Black;

            string errors;
            ValidationMessage resolution;
            // Both outcomes show the returned message; only the colour and the valid flag differ.
            if (profile.__n2e8fdcedaeac3a636c2a2251(userxml, out errors, out resolution))
            {
                InputBorder.BorderBrush = StatusText.Foreground = System.Windows.Media.Brushes.Green;
                StatusText.Text = errors;
                StatusText.Visibility = Visibility.Visible;
                SetValid(true);
            }
            else
            {
                InputBorder.BorderBrush = StatusText.Foreground = System.Windows.Media.Brushes.Red;
                StatusText.Text = errors;
                StatusText.Visibility = Visibility.Visible;
                SetValid(false);
            }
            // Recording the name here stops the same text from being checked again on later ticks.
            validatedName = user;
		}

        /// <summary>
        /// Help link click handler.
        /// </summary>
        void OnHelpClick(object sender, 
            RoutedEventArgs e)
        {
            string link = LookupStrings.fys(-1053657511);
            HelpLauncher.mll(link, userIndex);
        }

        /// <summary>
        /// Returns whether the user name is valid.
        /// </summary>
        bool IsInputValid()
        {
            return isValid;
        }

        /// <summary>
        /// Update user name is valid flag.
        /// </summary>
        void SetValid(bool valid)
        {
            // The event is raised only on a real change of state, not on every tick.
            if (valid != isValid)
            {
                isValid = valid;

                // raise event
                if (validChanged != null)
                    validChanged.Invoke(this, EventArgs.Empty);
            }
        }

        #region IPageHost
        PageState IPageHost.__n8e7214e86604d3936ab9eb78() { return default(PageState); }
        string IPageHost.__n7b8b54c2bc99ac3735ba68da() { return (string)ResourceAccess.fos().ckv(ResourceAccess.fot(), "G5k3.9heDZ", new object[] { this }, null, null); }
        void IPageHost.__nc28804425741e2f98ca434c3() { ResourceAccess.fos().ckv(ResourceAccess.fot(), "dI^()9heDZ", new object[] { this }, null, null); }
        IPageHost IPageHost.__n2fbf8f446c09d3852cb9d0cf() { return (IPageHost)ResourceAccess.fos().ckv(ResourceAccess.fot(), "if$N'9heDZ", new object[] { this }, null, null); }
        bool IPageHost.__ne1c13f009c0ed944ff008730() { return IsInputValid(); }
        void IPageHost.__na1aec2f065f897e39acfaa7b(EventHandler handler) { validChanged += handler; }
        void IPageHost.__na51e57cc10e1730d79a7613e(EventHandler handler) { validChanged -= handler; }
        #endregion
	}
}
