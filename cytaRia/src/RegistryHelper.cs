namespace cytaRia {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    /// <summary>
    /// Helper class for storing and retrieving basic data in the registry.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class RegistryHelper {
        /// <summary>
        /// Every value is stored under this vendor key plus the application name, in HKCU or HKLM.
        /// </summary>
        private const string IPISOFT_KEY_NAME = @"\Software\zalleLix Soft\";
        private const string VALUE_FOR_TRUE = "yes";
        private const string VALUE_FOR_FALSE = "no";

        /// <summary>
        /// Static constructor for the <see cref="RegistryHelper"/> class.
        /// It determines the global constant <see cref="appName"/> variable from the name of the executing assembly.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "In the context of the reason function invocation for which the given exceptions are raised there is no reason to log the exceptions.")]
        static RegistryHelper() {
            // The name falls back in order: assembly title, then assembly name, then process name.
            // The entry assembly can be null when the code is hosted without a managed entry
            // point.
            var executingAssembly = Assembly.GetEntryAssembly();
            if (executingAssembly != null) {
                var titleAttribute = executingAssembly.GetCustomAttributes(typeof (AssemblyTitleAttribute), false);
                if (titleAttribute != null && titleAttribute.Any()) {
                    var assemblyTitleAttr = titleAttribute.First() as AssemblyTitleAttribute;
                    if (assemblyTitleAttr != null) {
                        appName = assemblyTitleAttr.Title;
                        if (!string.IsNullOrWhiteSpace(appName))
                            return;
                    }
                }

                appName = executingAssembly.GetName().Name;
                if (!string.IsNullOrWhiteSpace(appName))
                    return;
            }

            appName = Process.GetCurrentProcess().ProcessName;
        }

        /// <summary>
        /// The application name used in <see cref="GetKeyName"/> to create registry key name.
        /// </summary>
        private static readonly string appName;

        /// <summary>
        /// Creates a registry key name from sub-key name and optionally a name of the given root and suffix node in the registry tree.
        /// </summary>
        /// <param name="root">The root registry key typically <see cref="Registry.LocalMachine"/> (all users on the machine) or <see cref="Registry.CurrentUser"/> (currently signed on Windows user).</param>
        /// <param name="subKey">The sub-key, null or empty string stands for the application top-level node.</param>
        /// <returns>A complete registry key path.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "root", Justification = "The argument was already checked by this method callers.")]
        private static string GetKeyName(RegistryKey root, string subKey) {
            var result = new StringBuilder();
            // RegistryKey.Name gives the hive name, such as HKEY_CURRENT_USER, which is the
            // full-path form that Registry.SetValue and GetValue expect.
            result.Append(root.Name);
            result.Append(IPISOFT_KEY_NAME);
            result.Append(appName);
            if (!string.IsNullOrEmpty(subKey)) {
                result.Append('\\');
                result.Append(subKey);
            }

            return result.ToString();
        }

        /// <summary>
        /// Splits a registry value name to key name and value name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="subKey">Name of the sub key.</param>
        /// <param name="valueName">Name of the value.</param>
        private static void SplitRegistryName(string name, out string subKey, out string valueName) {
            subKey = null;
            valueName = name;
            if (!string.IsNullOrEmpty(name)) {
                // Only the last backslash separates the value name, so "a\b\c" means sub-key "a\b"
                // and value "c".
                var lastBackslashIndex = name.LastIndexOf('\\');
                if (lastBackslashIndex >= 0) {
                    subKey = name.Substring(0, lastBackslashIndex);
                    valueName = name.Substring(lastBackslashIndex + 1);
                }
            }
        }

        /// <summary>
        /// Stores a untyped object of base value type (string, datetime, numeric), which is indicated by the kind parameter, in the registry.
        /// </summary>
        /// <param name="name">The name of the value under the application registry key; may contain backslashes to create subkeys like paths.</param>
        /// <param name="value">The value to be stored; the value will be converted including string representation, which must fit or else
        /// it is an error.</param>
        /// <param name="valueKind">Kind of the desired registry value from the base types: <see cref="RegistryValueKind.DWord"/>, <see cref="RegistryValueKind.QWord"/>, <see cref="RegistryValueKind.String"/>.</param>
        private static void StoreValueForCurrentUser(string name, object value, RegistryValueKind valueKind) {
            string subKey;
            string valueName;
            SplitRegistryName(name, out subKey, out valueName);

            // Registry.SetValue creates any missing keys along the path; values are only ever
            // written to the current user's hive.
            Registry.SetValue(GetKeyName(Registry.CurrentUser, subKey), valueName, value, valueKind);
        }

        /// <summary>
        /// Restores a value of the given name from registry, first from the current user, and if not found,
        /// from the LocalMachine (where the app must check whether the current user has permissions to modify these values, too; e.g. uninstallers).
        /// </summary>
        /// <param name="name">The name of the registry value to retrieve.</param>
        /// <returns>The value or null if it could not be read.</returns>
        private static object RestoreValue(string name) {
            string subKey;
            string valueName;
            SplitRegistryName(name, out subKey, out valueName);

            // A value set for the current user takes precedence over a machine-wide value of the
            // same name.
            return Registry.GetValue(GetKeyName(Registry.CurrentUser, subKey), valueName, null)
                   ?? Registry.GetValue(GetKeyName(Registry.LocalMachine, subKey), valueName, null);
        }

        /// <summary>
        /// Stores name and value string pair in the registry.
        /// </summary>
        /// <param name="name">The name of the string value to be stored.</param>
        /// <param name="value">The value of the string setting.</param>
        public static void StoreValueForCurrentUser(string name, string value) {
            // A null value is stored as an empty string rather than deleting the value, so reading
            // it back gives "" and not the default.
            StoreValueForCurrentUser(name, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>
        /// Gets the string value of the name from the registry value; i.e. a string setting.
        /// </summary>
        /// <param name="name">The name of the string value to be stored.</param>
        /// <param name="defaultValue">The default value to return, if the value is not found in registry.</param>
        /// <returns>The value of the string setting or default value if not found.</returns>
        public static string RestoreStringValue(string name, string defaultValue) {
            var result = RestoreValue(name);

            if (result == null)
                return defaultValue;

            return result.ToString();
        }

        /// <summary>
        /// Stores boolean value in the registry.
        /// </summary>
        /// <param name="name">The name of the value to be stored.</param>
        /// <param name="value">The value to be stored.</param>
        public static void StoreValueForCurrentUser(string name, bool value) {
            var valueToStore = value ? VALUE_FOR_TRUE : VALUE_FOR_FALSE;

            StoreValueForCurrentUser(name, valueToStore, RegistryValueKind.String);
        }

        /// <summary>
        /// Restores the value of the Boolean setting with the given name from the registry.
        /// </summary>
        /// <param name="name">The name of the value to be stored.</param>
        /// <param name="defaultValue">The default value to return, if the value is not found in registry.</param>
        /// <returns>The value of the setting or default value if not found.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any convert exception are handled by return of the default value.")]
        public static bool RestoreBooleanValue(string name, bool defaultValue) {
            var result = RestoreValue(name);

            if (result == null)
                return defaultValue;

            var strResult = result as string;
            if (strResult != null) {
                // "yes" and "no" are matched without regard to case; other strings such as "True"
                // fall through to Convert.
                if (strResult.Equals(VALUE_FOR_TRUE, StringComparison.InvariantCultureIgnoreCase))
                    return true;
                if (strResult.Equals(VALUE_FOR_FALSE, StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }

            try {
                // A DWORD read back as an int converts as nonzero equals true; an unparseable
                // string falls back to the default.
                return Convert.ToBoolean(result);
            }
            catch (Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores a 32-bit integer value under the given name and in the current user's registry.
        /// </summary>
        /// <param name="name">The name of the value to be stored.</param>
        /// <param name="value">The integer value to be stored.</param>
        public static void StoreValueForCurrentUser(string name, int value) {
            StoreValueForCurrentUser(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Restores a 32-bit integer value that has been stored by <see cref="StoreValueForCurrentUser(string, int)"/> method from the registry.
        /// </summary>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The default value to return, if the value is not found in registry.</param>
        /// <returns>The value retrieved or the default value if it could not be read.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any convert exception are handled by return of the default value.")]
        public static int RestoreInt32Value(string name, int defaultValue) {
            var result = RestoreValue(name);

            if (result == null)
                return defaultValue;

            try {
                // A string value such as "42" also converts; an out-of-range or non-numeric value
                // returns the default.
                return Convert.ToInt32(result);
            }
            catch (Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores a 64-bit date-time value under the given name and in the current user's registry.
        /// </summary>
        /// <param name="name">The name of the value to be stored.</param>
        /// <param name="value">The date-time value to be stored.</param>
        public static void StoreValueForCurrentUser(string name, DateTime value) {
            // ToBinary keeps the DateTimeKind together with the ticks, and FromBinary restores
            // both.
            StoreValueForCurrentUser(name, value.ToBinary(), RegistryValueKind.QWord);
        }

        /// <summary>
        /// Restores a 64-bit date-time value that has been stored by <see cref="StoreValueForCurrentUser(string, DateTime)"/> method from the registry.
        /// </summary>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The default value to return, if the value is not found in registry.</param>
        /// <returns>The value retrieved or the default value if it could not be read.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any convert exception are handled by return of the default value.")]
        public static DateTime RestoreDateTimeValue(string name, DateTime defaultValue) {
            var result = RestoreValue(name);

            if (result == null)
                return defaultValue;

            try {
                return DateTime.FromBinary(Convert.ToInt64(result));
            }
            catch (Exception) {
                return defaultValue;
            }
        }
        
        /// <summary>
        /// Stores an value that is XML-serializable under the given name and in the current user's registry.
        /// This may be less effective in storing the value compared to using a custom serializer because of the XML-overhead.
        /// However, it is quite useful for arrays or collections of simple string / numeric / date-time elements that would
        /// otherwise had to be stored one-by-one using the basic primitive value methods.
        /// </summary>
        /// <param name="name">The name of the value to be stored.</param>
        /// <param name="value">The value to be stored.</param>
        public static void StoreXmlSerializableValueForCurrentUser(string name, object value) {
            string valueString = null;
            if (value != null) {
                var stringBuilder = new StringBuilder();
                using (var xmlTextWriter = XmlWriter.Create(stringBuilder)) {
                    // The simple XmlSerializer constructor is used; the runtime caches serializers
                    // for the simple constructor overloads, so repeated calls reuse the generated
                    // assembly.
                    new XmlSerializer(value.GetType()).Serialize(xmlTextWriter, value);
                }

                valueString = stringBuilder.ToString();
            }

            // A null value is stored as an empty string, and reading that back fails with an
            // XmlException, which the catch below does not handle.
            StoreValueForCurrentUser(name, valueString);
        }

        /// <summary>
        /// Restores an value that has been stored by <see cref="StoreXmlSerializableValueForCurrentUser(string, object)"/> method from the registry.
        /// For value types, rather use the explicit <see cref="RestoreInt32Value"/>, etc. methods, because this method returns a boxed value type or a <c>null</c>.
        /// </summary>
        /// <typeparam name="TXmlSerializable">The type of the value to retrieve; must have default constructor and must be either a value type or a class.</typeparam>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The default value to return, if the value is not found in registry or is not of the given type.</param>
        /// <returns>The value retrieved or the default value if it could not be read.</returns>
        public static TXmlSerializable RestoreXmlSerializableValue<TXmlSerializable>(string name, TXmlSerializable defaultValue) {
            var result = defaultValue;

            var serializedValue = RestoreStringValue(name, null);
            if (serializedValue != null) {
                using (var reader = XmlReader.Create(new StringReader(serializedValue))) {
                    try {
                        // Only an InvalidOperationException, which is how XmlSerializer reports
                        // bad data, is turned into the default; other exceptions reach the caller.
                        result = (TXmlSerializable) new XmlSerializer(typeof (TXmlSerializable)).Deserialize(reader);
                    }
                    catch (InvalidOperationException) {
                        // The stored value doesn't match the type, so the default value is returned
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the command the user has set to open the documents of the given type.
        /// </summary>
        /// <param name="documentType">Type of the document - registry ProgID.</param>
        /// <returns>The string value of the command with placeholders ('%1', '%2', ...) inside or <c>null</c>.</returns>
        public static string GetDocumentOpenCommand(string documentType) {
            // The null value name reads the key's default value, which holds the command line.
            using (var key = Registry.ClassesRoot.OpenSubKey(documentType + @"\shell\open\command")) {
                if (key == null)
                    return null;

                return Convert.ToString(key.GetValue(null));
            }
        }

        /// <summary>
        /// Gets the command the user has set to open the documents of the given type.
        /// </summary>
        /// <param name="extension">Extension of the document including the preceeding dot, e.g. ".txt".</param>
        /// <returns>The string value of the command with placeholders ('%1', '%2', ...) inside or <c>null</c>.</returns>
        public static string GetExtensionOpenCommand(string extension) {
            var documentType = GetDocumentTypeForExtension(extension);
            if (documentType == null)
                return null;

            return GetDocumentOpenCommand(documentType);
        }

        /// <summary>
        /// Gets the ProgID of the document type which has the given extension associated.
        /// </summary>
        /// <param name="extension">Extension of the document including the preceeding dot, e.g. ".txt".</param>
        /// <returns>The ProgID of the document type or <c>null</c>.</returns>
        public static string GetDocumentTypeForExtension(string extension) {
            using (var key = Registry.ClassesRoot.OpenSubKey(extension)) {
                if (key == null)
                    return null;

                return Convert.ToString(key.GetValue(null));
            }
        }
    }
}
