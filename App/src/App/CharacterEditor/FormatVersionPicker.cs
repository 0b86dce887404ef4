/*
 * Pairs a combo box of format versions with two radio buttons and exposes both through get and set
 * methods. The caller supplies the combo items and reads or sets the selected value, and the radio
 * pair maps to one boolean. Any combo selection change or radio check after the control has loaded
 * sets a flag that callers read through HasUserChanged. That flag is only ever set to true here.
 */
namespace App.CharacterEditor
{
    using cytaRia.UIHelpers;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using evveTix.Fbx;

    public sealed partial class FormatVersionPicker : UserControl, IComponentConnector
    {
        private bool userChanged;

        public FormatVersionPicker()
        {
            InitializeComponent();

            formatVersionCombo.SelectionChanged += OnSelectionChanged;
            exportPreProcessedRadio.Checked += OnSelectionChanged;
            exportPostProcessedRadio.Checked += OnSelectionChanged;
        }

        public IEnumerable<FormatVersion> GetFormatVersions()
        {
            // Returns null before SetFormatVersions is called. The cast fails if ItemsSource holds
            // another kind of sequence.
            return (IEnumerable<FormatVersion>)formatVersionCombo.ItemsSource;
        }

        public void SetFormatVersions(IEnumerable<FormatVersion> guids)
        {
            formatVersionCombo.ItemsSource = guids;
        }

        public string GetSelectedFormat()
        {
            // Cast to string, so the combo's selected value must resolve to a string or null.
            return (string)formatVersionCombo.SelectedValue;
        }

        public void SetSelectedFormat(string guid)
        {
            formatVersionCombo.SelectedValue = guid;
        }

        public bool IsEnabledSelected()
        {
            // IsChecked is nullable, so an unchecked (false) or indeterminate (null) state both
            // read as false.
            return exportPreProcessedRadio.IsChecked == (bool?)true;
        }

        /// <summary>
        /// True checks the pre-processed radio and false checks the post-processed one.
        /// </summary>
        public void SetEnabledSelected(bool value)
        {
            if (value)
            {
                exportPreProcessedRadio.IsChecked = true;
            }
            else
            {
                exportPostProcessedRadio.IsChecked = true;
            }
        }

        public bool HasUserChanged()
        {
            return userChanged;
        }

        private void SetUserChanged(bool flag)
        {
            userChanged = flag;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Before loading, setup through the Set methods does not count as a user change. After
            // loading, even programmatic changes set the flag.
            if (IsLoaded)
            {
                SetUserChanged(true);
            }
        }
    }
}
