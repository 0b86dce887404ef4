/*
 * Wraps a profile selector (ProfileSelect, filled with string key/value pairs) and two toggles
 * (CurrentUser and Global), and records whether any of them changed after the control loaded.
 * Changes made before IsLoaded, such as setting items and the initial selection during setup, are
 * ignored. Any later change sets the flag, whether it comes from the user or from code.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for SpeedProfileWidget.xaml
    /// </summary>
    public sealed partial class SpeedProfileWidget : UserControl
    {
        public SpeedProfileWidget()
        {
            InitializeComponent();

            // All three sources share one handler, so a change to the selection or to either
            // toggle sets the same flag.
            ProfileSelect.SelectionChanged += satisfyWinRT_ProfileSelectChanged;
            CurrentUser.Checked += satisfyWinRT_ProfileSelectChanged;
            Global.Checked += satisfyWinRT_ProfileSelectChanged;
        }

        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,string>> GetItems()
        {
            // The cast returns null when no items were set, and throws if ItemsSource holds some
            // other collection type.
            return (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>)ProfileSelect.ItemsSource;
        }
        public void SetItems(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> value)
        {
            ProfileSelect.ItemsSource = value;
        }
        public string GetSelectedValue()
        {
            return (string)ProfileSelect.SelectedValue;
        }
        public void SelectValue(string value)
        {
            ProfileSelect.SelectedValue = value;
        }

        public bool IsPrimarySelected()
        {
            // An indeterminate (null) IsChecked counts as not selected.
            return CurrentUser.IsChecked.GetValueOrDefault();
        }
        public void SetPrimarySelected(bool value)
        {
            // False is expressed by checking Global, not by clearing CurrentUser.
            if(value)
                CurrentUser.IsChecked = true;
            else
                Global.IsChecked = true;
        }

        public bool HasUserChanged()
        {
            return profileChanged;
        }
        private void CommitProfileChanged(bool value)
        {
            profileChanged = value;
        }
        /// <summary>
        /// Once set to true, the flag stays true for the control's lifetime.
        /// </summary>
        private bool profileChanged = false;

        private void satisfyWinRT_ProfileSelectChanged(object sender, RoutedEventArgs e)
        {
            // The IsLoaded check keeps setup-time changes from counting as user edits.
            if (this.IsLoaded) CommitProfileChanged(true);
        }
    }
}
