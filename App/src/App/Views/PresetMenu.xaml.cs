using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// PresetMenu.xaml 的交互逻辑
    /// </summary>
    public sealed partial class PresetMenu : System.Windows.Controls.UserControl
    {
        private EventHandler<PresetEventArgs> m_setForegroundEvent;
        private EventHandler<PresetEventArgs> m_setTextEvent;

        public PresetMenu()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Raised when a preset is selected.
        /// </summary>
        public event EventHandler<PresetEventArgs> PresetSelected
        {
            // PresetSelected is stored in m_setForegroundEvent, and PresetRemoved is stored in
            // m_setTextEvent. The names of the fields do not match the events.
            add { m_setForegroundEvent = (EventHandler<PresetEventArgs>)Delegate.Combine(m_setForegroundEvent, value); }
            remove { m_setForegroundEvent = (EventHandler<PresetEventArgs>)Delegate.Remove(m_setForegroundEvent, value); }
        }

        /// <summary>
        /// Raised when a preset, or all presets, are removed.
        /// </summary>
        public event EventHandler<PresetEventArgs> PresetRemoved
        {
            add { m_setTextEvent = (EventHandler<PresetEventArgs>)Delegate.Combine(m_setTextEvent, value); }
            remove { m_setTextEvent = (EventHandler<PresetEventArgs>)Delegate.Remove(m_setTextEvent, value); }
        }
        void Color_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext of the menu item must be a boxed int. Any other value makes this
            // cast throw an InvalidCastException.
            int colorIndex = (int)((MenuItem)sender).DataContext;
            cytaRia.DelegateHelper.RaiseEvent(this, m_setForegroundEvent, new PresetEventArgs(colorIndex));
        }

        private void OnPresetSelected(object sender, PresetEventArgs e)
        {
            // This forwards an existing argument object unchanged, so the receivers of
            // PresetSelected get the same instance.
            cytaRia.DelegateHelper.RaiseEvent(this, m_setForegroundEvent, e);
        }

        void Text_Click(object sender, RoutedEventArgs e)
        {
            // A click on a remove item raises PresetRemoved with that item's index. Clear_Click
            // raises the same event for removing all presets.
            int textIndex = (int)((MenuItem)sender).DataContext;
            cytaRia.DelegateHelper.RaiseEvent(this, m_setTextEvent, new PresetEventArgs(textIndex));
        }

        void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The parameterless arguments mark a remove-all. GetSelectsAll is true and
            // GetPresetIndex returns 0, so receivers must check GetSelectsAll before they use the
            // index.
            cytaRia.DelegateHelper.RaiseEvent(this, m_setTextEvent, new PresetEventArgs());
        }
        /// <summary>
        /// Event arguments for the preset menu events.
        /// </summary>
        public sealed class PresetEventArgs : EventArgs
        {
            private readonly int m_colorIndex;
            private bool m_isClearEvent;

            public PresetEventArgs(int maxLength)
            {
                // The value stored here is the preset index, despite the parameter name.
                m_colorIndex = maxLength;
                SetSelectsAll(false);
            }

            public PresetEventArgs()
            {
                SetSelectsAll(true);
            }

            /// <summary>
            /// Is this a clear event message?
            /// </summary>
            public bool GetSelectsAll()
            {
                return m_isClearEvent;
            }

            /// <summary>
            /// Sets whether the message is a clear event.
            /// </summary>
            private void SetSelectsAll(bool value)
            {
                m_isClearEvent = value;
            }

            /// <summary>
            /// Gets the preset index given in the message, if <see cref="GetSelectsAll()"/> is false.
            /// </summary>
            public int GetPresetIndex()
            {
                return m_colorIndex;
            }
        }
    }
}
