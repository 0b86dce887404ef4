using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ActorSetupWizard {
    public sealed class PopupToggleButton : ToggleButton {
        public PopupToggleButton() {
            IsTabStop = false;
        }

        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register(
                ResourceStrings4.GetString(-1721330156), typeof(Popup),
                typeof(PopupToggleButton),
                new PropertyMetadata(OnPopupChanged));

        public Popup Popup {
            get { return (Popup) GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }

        /// <summary>
        ///     Triggered whenever the Popup property changes
        /// </summary>
        private static void OnPopupChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((PopupToggleButton) source).OnPopupChanged(e.OldValue as Popup, e.NewValue as Popup);
        }

        private void OnPopupChanged(Popup oldValue, Popup newValue) {
            if (oldValue != null) {
                oldValue.Closed -= OnPopupClosed;
            }

            if (newValue != null) {
                newValue.Closed += OnPopupClosed;

                if (newValue.PlacementTarget == null) {
                    newValue.PlacementTarget = this;
                }
            }
        }

        protected override void OnChecked(RoutedEventArgs args) {
            base.OnChecked(args);

            if (Popup != null) {
                Popup.IsOpen = true;
            }
        }

        protected override void OnUnchecked(RoutedEventArgs args) {
            base.OnUnchecked(args);

            if (Popup != null) {
                Popup.IsOpen = false;
            }
        }

        private void OnPopupClosed(object sender, EventArgs e) {
            if (!IsPressed) {
                IsChecked = false;
            }
        }
    }
}
