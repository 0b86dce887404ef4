/*
 * Persists a WPF window's maximized flag and size per user in the registry as an invariant-culture
 * "bool,width,height" string, and restores them on attach. Attach builds an instance whose
 * constructor hooks StateChanged and SizeChanged to StoreSettings and then calls RestoreSettings.
 * Both storing and restoring read through GetStoredSettings, which falls back to -1 sizes and
 * clamps sizes to the work area.
 */
using System;
using System.Globalization;
using System.Windows;
using cytaRia;

namespace zensaNix {
    public class WindowSettingsManager {
        private readonly Window _window;
        private readonly string _registryValueName;

        private static readonly TraceWriter Tracer = new TraceWriter(typeof(WindowSettingsManager));

        private WindowSettingsManager(Window window, string registryValueName) {
            _window = window;
            _registryValueName = registryValueName;

            window.StateChanged += (s, e) => StoreSettings();
            window.SizeChanged += OnChangedSizeOrLocation;

            RestoreSettings();
        }

        public static void Attach(Window window, string registryValueName) {
            if (window == null) {
                throw new ArgumentNullException("window");
            }

            // The instance is not kept here; the delegates subscribed to the window's events hold
            // references to it.
            new WindowSettingsManager(window, registryValueName);
        }


        private void OnChangedSizeOrLocation(object sender, SizeChangedEventArgs e) {
            StoreSettings();
        }


        private void StoreSettings() {
            // Sometimes setting window state to minimized triggers a size change event.
            if (_window.WindowState == WindowState.Minimized) {
                return;
            }

            bool isMaximized;
            int width;
            int height;
            // Reading the stored values first lets a maximized window write back its previous
            // normal size, e.g. stored "False,800,600" becomes "True,800,600".
            GetStoredSettings(out isMaximized, out width, out height);

            isMaximized = (_window.WindowState == WindowState.Maximized);
            if (!isMaximized) {
                // The casts truncate, so an ActualWidth of 1023.5 is saved as 1023.
                width = (int)_window.ActualWidth;
                height = (int)_window.ActualHeight;
            }

            string[] args = { isMaximized.ToString(CultureInfo.InvariantCulture), width.ToString(CultureInfo.InvariantCulture), height.ToString(CultureInfo.InvariantCulture) };

            try {
                // Failures are only logged, so a registry error never escapes the window event
                // handler.
                RegistryHelper.StoreValueForCurrentUser(_registryValueName, String.Join(",", args));
            }
            catch (Exception ex) {
                Tracer.Warning(ex, ". Could not save '{0}' to registry.", _registryValueName);
            }
        }


        private void RestoreSettings() {
            bool isMaximized;
            int width;
            int height;
            GetStoredSettings(out isMaximized, out width, out height);

            // Zero or the -1 fallback leaves the window's own size unchanged.
            if (width > 0) {
                _window.Width = width;
            }

            if (height > 0) {
                _window.Height = height;
            }

            _window.WindowState = isMaximized ? WindowState.Maximized : WindowState.Normal;
        }

        private void GetStoredSettings(out bool isMaximized, out int width, out int height) {
            string data;

            try {
                // When the value is absent, the default "False,-1,-1" parses to not maximized with
                // no size.
                data = RegistryHelper.RestoreStringValue(_registryValueName, bool.FalseString + ",-1,-1");
            }
            catch (Exception ex) {
                Tracer.Warning(ex, ". Could not locate '{0}' in registry, using default values.", _registryValueName);
                // An empty string splits into a single empty part, so the flag becomes false and
                // both sizes become -1.
                data = String.Empty;
            }

            // The limit of 3 keeps any extra commas inside the third part, which then fails to
            // parse and yields -1.
            var parts = data.Split(new[] { ',' }, 3);

            if (!bool.TryParse(parts[0], out isMaximized)) {
                isMaximized = false;
            }

            // NumberStyles.None rejects signs and whitespace, so a stored "-1" fails to parse and
            // falls back to -1 here anyway.
            if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out width)) {
                width = -1;
            }

            if (parts.Length < 3 || !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out height)) {
                height = -1;
            }

            // check that saved size is small enough to fit on selected monitor
            if (width > System.Windows.SystemParameters.WorkArea.Width) {
                // Truncates to the work area, e.g. a stored 2560 with a 1920-wide work area
                // becomes 1920; -1 is never raised.
                width = (int)System.Windows.SystemParameters.WorkArea.Width;
            }
            if (height > System.Windows.SystemParameters.WorkArea.Height) {
                height = (int)System.Windows.SystemParameters.WorkArea.Height;
            }
        }
    }
}
