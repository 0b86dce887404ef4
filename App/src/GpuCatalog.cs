/*
 * Enumerates the machine's graphics adapters once, when the class is first used, and keeps four
 * things: every adapter, the ones flagged default or compatible, the single default adapter, and a
 * current selection. Each adapter is read through AdapterReader, which builds an ID from vendor,
 * device and description, tests Direct3D 11 support and vendor rules, and names attached monitors
 * from display-device enumeration and EDID data. The selection starts as the default adapter
 * alone. It is then replaced by a list saved in the current user's registry under a key built from
 * all adapter IDs, so a saved selection only applies to the same set of adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using System.Runtime.InteropServices;
using System.Text;
using cytaRia;
using Microsoft.Win32.SafeHandles;
using evveTix.SharpDXIntegration;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Windows;
using Device = SharpDX.Direct3D11.Device;

public static class GpuCatalog
{
    static readonly evveTix.SharpDXIntegration.GpuInfo[] allAdapters;

    
    static readonly evveTix.SharpDXIntegration.GpuInfo[] compatibleAdapters;

    
    static readonly evveTix.SharpDXIntegration.GpuInfo defaultAdapter;

    /// <summary>
    /// Not readonly because RestoreSelectedAdapters and SetSelectedAdapters replace it after
    /// construction.
    /// </summary>
    static evveTix.SharpDXIntegration.GpuInfo[] selectedAdapters;

    
    static GpuCatalog()
    {
        try
        {
            // allAdapters must be filled first: GetSettingsKey and RestoreSelectedAdapters read it
            // through GetAllAdapters, and defaultAdapter is derived from it.
            allAdapters = LoadAdapters().ToArray();
            compatibleAdapters = allAdapters
                .Where(a => a.IsDefault || a.IsCompatible)
                .ToArray();
            // SingleOrDefault throws if more than one adapter reports itself as default, and
            // returns null if none does.
            defaultAdapter = allAdapters.SingleOrDefault(a => a.IsDefault);
            // With no default adapter the selection is an empty array rather than null, so callers
            // of GetSelectedAdapters can always enumerate it.
            selectedAdapters = defaultAdapter != null ? new[] { defaultAdapter } : new evveTix.SharpDXIntegration.GpuInfo[0];
            RestoreSelectedAdapters();
        }
        catch (Exception e)
        {
            // The exception is logged and rethrown, so the type fails to initialize and every
            // later use of GpuCatalog throws a TypeInitializationException.
            TempLogger.Log("Failed to initialize GpuInfo", new object[] { e });
            throw;
        }
    }

    /// <summary>
    /// Returns all GPUs and monitors description
    /// </summary>
    public static IReadOnlyCollection<GpuInfo> GetAllAdapters()
    {
        return allAdapters;
    }

    /// <summary>
    /// Returns the default GPU and all compatible GPUs
    /// </summary>
    public static IReadOnlyCollection<GpuInfo> GetCompatibleAdapters()
    {
        return compatibleAdapters;
    }

    public static GpuInfo GetDefaultAdapter()
    {
        return defaultAdapter;
    }

    private static IEnumerable<GpuInfo> LoadAdapters()
    {
        // All three overrides are null, so every flag comes from the adapter itself.
        return AdapterReader.GetAdapterReaders().Select(a => a.CreateGpuInfo(null, null, null)).ToList();
    }

    public static IReadOnlyCollection<GpuInfo> GetSelectedAdapters()
    {
        return selectedAdapters;
    }

    internal static void ReportStatus(int value)
    {
        // Passes the value to the loader's invoker together with a resource stream and an
        // identifier string; nothing is returned.
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "GIP#iYd(K`", new object[] { value });
    }

    public static bool ShowOwnedDialog(int value, System.Windows.Window owner)
    {
        // The result of Evaluate is unboxed to bool, so a null or non-bool result throws here.
        return (bool) ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "9XhI>Yd(KL", new object[] { value, owner });
    }

    /// <summary>
    /// The key is the prefix followed by every adapter ID joined by the separator, e.g. two
    /// adapters A and B give prefix + A + separator + B, so adding or removing an adapter changes
    /// the key.
    /// </summary>
    private static string GetSettingsKey()
    {
        var prefix = @"3H_&ul[^,74KSS<0!TaSk?";
        var separator = @"/j";
        var categories = GetAllAdapters();

        return prefix
             + string.Join(separator, categories.Select(a => a.Id));
    }

    /// <summary>
    /// Does not validate the array: it sets the selection and persists it as newline-joined IDs,
    /// the format RestoreSelectedAdapters splits on.
    /// </summary>
    static void SetSelectedAdapters(GpuInfo[] value)
    {
        selectedAdapters = value;

        var settingsValue = GetSettingsKey();
        var separator = "\n";

        var valueId = string.Join(separator, value.Select(a => a.Id));

        RegistryHelper.StoreValueForCurrentUser(settingsValue, valueId);
    }

    static void RestoreSelectedAdapters()
    {
        // Missing values default to an empty string, which yields no IDs after blank entries are
        // dropped.
        var id = RegistryHelper.RestoreStringValue(GetSettingsKey(), string.Empty)
            .Split(new[] { '\n' })
            .Select(a => a.Trim()) 
            .Where(a => !string.IsNullOrEmpty(a))
            .ToList();

        // Nothing saved means the default-only selection from the constructor stays.
        if (!id.Any())
        {
            return;
        }

        var availableCategories = GetAllAdapters().ToList();

        // Collects one adapter per saved ID, in saved order.
        var orderedCategorys = new List<evveTix.SharpDXIntegration.GpuInfo>();
        foreach (var a in id)
        {
            // Identical cards share an ID, so among matches the default is preferred, then
            // compatible ones, then the rest.
            var orderedCategory = availableCategories
                .Where(b => b.Id == a)
                .OrderBy(b => b.IsDefault ? 0 : b.IsCompatible ? 1 : 2)
                .FirstOrDefault();

            // One unknown or unusable ID abandons the whole saved list and keeps the current
            // selection.
            if (orderedCategory == null || !(orderedCategory.IsDefault || orderedCategory.IsCompatible))
            {
                return;
            }

            orderedCategorys.Add(orderedCategory);
            // Removing the match means a saved ID listed twice maps to two distinct adapters with
            // that ID instead of the same one twice.
            availableCategories.Remove(orderedCategory);
        }

        // The saved list is applied only if it includes the default adapter and has an allowed
        // count.
        if (orderedCategorys.Contains(GetDefaultAdapter()))
        {
            if (IsValidCount(orderedCategorys.Count))
            {
                selectedAdapters = orderedCategorys.ToArray();
            }
        }
    }

    /// <summary>
    /// Only 1, 2 and 4 adapters are allowed; 0, 3 and anything above 4 are rejected.
    /// </summary>
    public static bool IsValidCount(int countGPU)
    {
        return countGPU switch
        {
            1 or 2 or 4 => true,
            _ => false
        };
    }

    /// <summary>
    /// Drops adapters from the end until the count is allowed: 3 becomes 2, 5 to 7 become 4, and 0
    /// or 1 stay as they are because the loop stops at 1.
    /// </summary>
    private static GpuInfo[] TrimToValidCount(GpuInfo[] adapters)
    {
        var numberToUse = adapters.Length;

        while (numberToUse > 1 && !IsValidCount(numberToUse))
        {
            numberToUse--;
        }

        // The input array is returned unchanged when no trimming was needed.
        return numberToUse != adapters.Length
            ? adapters.Take(numberToUse).ToArray()
            : adapters;
    }

    private sealed class AdapterReader
    {
        private readonly GraphicsAdapter adapter;

        public AdapterReader(GraphicsAdapter a)
        {
            adapter = a;
        }

        private static bool IsMicrosoftBasicRenderDriver(GraphicsAdapter a)
        {
            // Matched by vendor and device ID together, so the check holds regardless of the
            // description text.
            return a.Description.VendorId == 0x1414 && a.Description.DeviceId == 0x008c;
        }

        private static bool IsSoftware(GraphicsAdapter a)
        {
            return (a.Description.Flags & AdapterFlags.Software) ==
                   AdapterFlags.Software;
        }
        private static bool ShouldEnumerate(GraphicsAdapter a)
        {
            // Software adapters are skipped unless one is the default adapter.
            return a.IsDefaultAdapter || !IsSoftware(a);
        }

        private static bool IsSupported(GraphicsAdapter a)
        {
            // Supported requires feature level 11.0 and excludes the basic render driver and
            // software adapters.
            return Device.IsSupportedFeatureLevel(a, FeatureLevel.Level_11_0)
                && !IsMicrosoftBasicRenderDriver(a)
                && !IsSoftware(a);
        }

        public static List<AdapterReader> GetAdapterReaders()
        {
            return SharpDX.Toolkit.Graphics.GraphicsAdapter.Adapters.Where(ShouldEnumerate).Select(a => new AdapterReader(a)).ToList();
        }

        /// <summary>
        /// Each nullable override, when set, replaces the flag read from the adapter.
        /// </summary>
        public GpuInfo CreateGpuInfo(bool? defaultOverride, bool? supportedOverride, bool? compatibleOverride)
        {
            var id = GetAdapterId(adapter);

            var s = adapter.Description.Description;
            if (string.IsNullOrEmpty(s))
            {
                // Fallback name from the hex IDs, e.g. vendor 0x10DE and device 0x1B80 give
                // VID_10DE&PID_1B80.
                s = $"VID_{adapter.Description.VendorId:X4}&PID_{adapter.Description.DeviceId:X4}";
            }

            var supported = IsSupported(adapter);
            var flag = defaultOverride ?? adapter.IsDefaultAdapter;
            var flag2 = supportedOverride ?? supported;
            var isCompatible = compatibleOverride ?? HasVendorSupport(adapter);
            var array = GetMonitorNames(adapter);
            return new GpuInfo(id, adapter, s, array, flag, flag2, isCompatible);
        }

        private static string GetAdapterId(GraphicsAdapter a)
        {
            var description = a.Description;
            // Two identical cards produce the same ID string because it contains no per-slot data.
            return $"VendorId={description.VendorId};DeviceId={description.DeviceId};Description={description.Description}";
        }

        private static bool HasVendorSupport(GraphicsAdapter a)
        {
            var vendorId = a.Description.VendorId;
            // Only two vendor IDs can pass: one accepted outright, the other only if its device ID
            // is in AmdCompatibleDeviceIds.
            if (vendorId != 4098)
            {
                if (vendorId == 32902)
                {
                    return true;
                }
            }
            else
            {
                // BinarySearch needs AmdCompatibleDeviceIds sorted ascending; a non-negative index
                // means the device ID was found.
                return Array.BinarySearch(AmdCompatibleDeviceIds, a.Description.DeviceId) >= 0;
            }
            return false;
        }

        private static unsafe string[] GetMonitorNames(GraphicsAdapter a)
        {
            var monitorNames = new List<string>();
            // The toolkit adapter is cast to a DXGI Adapter to reach its outputs.
            foreach (var d in ((Adapter)a).Outputs)
            {
                string device;
                var deviceName = d.Description.DeviceName;

                string desktopMode;
                if (!d.Description.IsAttachedToDesktop)
                {
                    // Outputs not attached to the desktop get no size suffix.
                    desktopMode = string.Empty;
                }
                else
                {
                    var format = @" [1R®ó×𬰊 O loqîp@";
                    var description = d.Description;
                    // Width and height come from the desktop bounds, e.g. Left 1920 and Right 3840
                    // give width 1920.
                    var width = description.DesktopBounds.Right - description.DesktopBounds.Left;
                    description = d.Description;
                    var height = description.DesktopBounds.Bottom - description.DesktopBounds.Top;
                    desktopMode = string.Format(format, width, height);
                }
                var suffix = desktopMode;

                bool hasMore = true;
                uint iVal = 0;
                // Monitors under this output are enumerated by index until EnumDisplayDevices
                // returns false.
                while (hasMore)
                {
                    var deviceStructure = new DisplayDeviceInfo() { StructSize = (uint)Marshal.SizeOf(typeof(DisplayDeviceInfo)) };
                    hasMore = EnumDisplayDevices(deviceName, iVal, out deviceStructure, 1);
                    if (hasMore)
                    {
                        // The display-device string is the name used when no EDID name is found.
                        device = deviceStructure.GetDeviceString();
                        var instanceId = ToDeviceInstanceId(deviceStructure.GetDeviceId());
                        int node;
                        SafeRegistryHandle key;
                        // Both configuration-manager calls must return 0 before the device's
                        // registry key is read; otherwise the display-device string is kept.
                        if (CM_Locate_DevNode(out node, instanceId, 0) == 0 && CM_Open_DevNode_Key(node, 131097, 0, 1, out key, 0) == 0)
                        {
                            // The using block closes the registry handle even if reading EDID
                            // throws.
                            using (key)
                            {
                                if (Microsoft.Win32.RegistryKey.FromHandle(key).GetValue("EDID") is byte[] information)
                                {
                                    var monitorName = ParseEdidMonitorName(information);
                                    if (monitorName != null)
                                    {
                                        device = monitorName;
                                    }
                                }
                            }
                        }
                        // Each monitor is added once, with the output's size suffix appended.
                        monitorNames.Add(device + suffix);
                    }
                    // The index advances after every call, including the last one that ends the
                    // loop.
                    iVal += 1;
                }
            }
            return monitorNames.ToArray();
        }
        private static string ParseEdidMonitorName(byte[] a)
        {
            // Data shorter than the 128-byte EDID base block yields null.
            if (a == null || a.Length < 128)
            {
                return null;
            }
            // Checks the four 18-byte descriptors at offsets 54, 72, 90 and 108.
            for (var num = 54; num < 126; num += 18)
            {
                // A descriptor whose first three bytes and fifth byte are zero and whose tag byte
                // is 252 is the EDID monitor-name descriptor.
                if (a[num] == 0 && a[num + 1] == 0 && a[num + 2] == 0 && a[num + 4] == 0 && a[num + 3] == 252)
                {
                    try
                    {
                        // The name occupies the 13 bytes after the descriptor header and ends at
                        // the first newline if there is one.
                        var text = Encoding.GetEncoding(437).GetString(a, num + 5, 13);
                        var num2 = text.IndexOf('\n');
                        return num2 < 0 ? text : text.Substring(0, num2);
                    }
                    catch (ArgumentException)
                    {
                        // If decoding throws ArgumentException, the next descriptor is tried.
                        continue;
                    }
                }
            }
            return null;
        }

        private static string ToDeviceInstanceId(string a)
        {
            var instanceId = a;
            // Cuts the ID at the last occurrence of a resource string, if present.
            var num = instanceId.LastIndexOf(ResourceStrings4.GetString(-194601608));
            if (num >= 0)
            {
                instanceId = instanceId.Substring(0, num);
            }
            if (instanceId.StartsWith(ResourceStrings4.GetString(-194601615)))
            {
                // Exactly four characters are removed whatever the length of the matched prefix.
                instanceId = instanceId.Substring(4);
            }
            // Turns '#' separators into backslashes, the form passed to CM_Locate_DevNode.
            return instanceId.Replace('#', '\\');
        }

        #region OutInfo
        /// <summary>
        /// Sequential layout matching the display-device record filled by EnumDisplayDevices;
        /// StructSize holds its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DisplayDeviceInfo
        {
            public uint StructSize;
            private DeviceNameBuffer deviceName;
            private DeviceStringBuffer deviceString;
            private uint stateFlags;
            private DeviceIdBuffer deviceId;
            private DeviceKeyBuffer deviceKey;

            /// <summary>
            /// Each getter pins the first char of a buffer and reads up to the first null
            /// character.
            /// </summary>
            public unsafe string GetDeviceName()
            {
                fixed (char* ptr = &deviceName.NameChars)
                {
                    return new string(ptr);
                }
            }

            public unsafe string GetDeviceString()
            {
                fixed (char* ptr = &deviceString.StringChars)
                {
                    return new string(ptr);
                }
            }

            public uint GetStateFlags()
            {
                return stateFlags;
            }

            public unsafe string GetDeviceId()
            {
                fixed (char* ptr = &deviceId.IdChars)
                {
                    return new string(ptr);
                }
            }

            public unsafe string GetDeviceKey()
            {
                fixed (char* ptr = &deviceKey.KeyChars)
                {
                    return new string(ptr);
                }
            }
            /// <summary>
            /// Size sets the buffer length in bytes, so the single char field stands for the start
            /// of an inline array.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 64, CharSet = CharSet.Auto)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct DeviceNameBuffer
            {
                public char NameChars;
            }

            [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct DeviceStringBuffer
            {
                public char StringChars;
            }

            [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct DeviceIdBuffer
            {
                public char IdChars;
            }

            [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct DeviceKeyBuffer
            {
                public char KeyChars;
            }
        }
        #endregion

        private static readonly int[] AmdCompatibleDeviceIds;

        [DllImport("setupapi.dll", EntryPoint = "CM_Locate_DevNode", CharSet = CharSet.Auto)]
        private static extern int CM_Locate_DevNode(out int p_, [MarshalAs(UnmanagedType.LPTStr)] string p0, int p1);

        [DllImport("setupapi.dll", EntryPoint = "CM_Open_DevNode_Key")]
        private static extern int CM_Open_DevNode_Key(int p0, int p1, int p2, int p3, out SafeRegistryHandle p4, int p5);

        [DllImport("user32.dll", EntryPoint = "EnumDisplayDevices", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumDisplayDevices([In][MarshalAs(UnmanagedType.LPTStr)] string p0, uint p1, out DisplayDeviceInfo p2, uint p3);
    }
}
