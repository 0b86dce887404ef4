/*
 * Enumerates the system's graphics adapters once, in the static constructor, and turns each into a
 * GpuInfo. It keeps three cached views: all adapters, those flagged default or compatible, and the
 * single one flagged default. The current selection starts as that default adapter (or empty). It
 * is replaced by the selection saved in the current user's registry only if every saved id still
 * matches a usable adapter, the default one is included and the count is allowed.
 * SaveGpuConfiguration writes ids in the newline-separated form RestoreGpuConfiguration reads,
 * under a value name built from every adapter id. The nested AdapterProbe filters and classifies
 * DXGI adapters and names their displays through native display-device and configuration-manager
 * calls, preferring a monitor name parsed from EDID bytes.
 */
using Zallelix.Helpers.Ext;
using zallelix.Wpf.Tools;
using cytaRia;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace evveTix.SharpDXIntegration
{
    /// <summary>
    /// Manages GPU devices available in the system.
    /// </summary>
    public static partial class GpuManager
    {
        /// <summary>
        /// Every adapter that passed AdapterProbe's filter, in enumeration order; assigned once in
        /// the static constructor.
        /// </summary>
        private static readonly GpuInfo[] StoredGpus;
        /// <summary>
        /// Subset of StoredGpus flagged default or compatible; a restored selection may only
        /// contain adapters that meet the same test.
        /// </summary>
        private static readonly GpuInfo[] StoredDefaultGpus;
        /// <summary>
        /// The one adapter with IsDefault set, or null when none is.
        /// </summary>
        private static readonly GpuInfo StoredDefaultGpu;

        /// <summary>
        /// Current selection returned by GetSelectedGpus; SaveGpuConfiguration and
        /// RestoreGpuConfiguration replace the whole array.
        /// </summary>
        private static GpuInfo[] currentGpus;

        static GpuManager()
        {
            try
            {
                StoredGpus = GetGpus().ToArray();

                // SingleOrDefault throws if two adapters report IsDefault, which lands in the
                // catch below.
                var storedDefaultGpu = StoredGpus.SingleOrDefault(x => x.IsDefault);
                var storedDefaultGpus = StoredGpus.Where(x => x.IsDefault || x.IsCompatible).ToArray();
                StoredDefaultGpu = storedDefaultGpu;
                StoredDefaultGpus = storedDefaultGpus;
                // Fallback before restoring: the default adapter alone, or an empty array when no
                // adapter is default.
                currentGpus = StoredDefaultGpu != null ? new[] { StoredDefaultGpu } : new GpuInfo[0];
                // Must run after the fields above are assigned, because it reads GetAllGpus and
                // GetDefaultGpu.
                RestoreGpuConfiguration();
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the type initializer fails and later use of
                // GpuManager throws TypeInitializationException.
                ProgramMisc.InternalErrorLog(UiText.GraphicsAdapterSelectionInitError, ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all GPU devices available in the system.
        /// </summary>
        public static IReadOnlyCollection<GpuInfo> GetAllGpus()
        {
            return StoredGpus;
        }

        /// <summary>
        /// Gets all compatible GPU devices available in the system.
        /// </summary>
        public static IReadOnlyCollection<GpuInfo> GetCompatibleGpus()
        {
            return StoredDefaultGpus;
        }

        /// <summary>
        /// Gets default GPU device available in the system.
        /// </summary>
        public static GpuInfo GetDefaultGpu()
        {
            return StoredDefaultGpu;
        }

        /// <summary>
        /// Gets all GPU devices available in the system.
        /// </summary>
        private static IEnumerable<GpuInfo> GetGpus()
        {
            var adapters = AdapterProbe.GetAdapters();
            // ToList forces every probe now, so all native queries happen inside the static
            // constructor.
            return adapters.Select(x => x.BuildGpuInfo()).ToList();
        }

        /// <summary>
        /// Gets all GPU devices selected for use in the program.
        /// </summary>
        public static IReadOnlyCollection<GpuInfo> GetSelectedGpus()
        {
            return currentGpus;
        }

        public static bool ApplyToWindow(int requestCount, Window ownerWindow)
        {
            // Runs HandleGpuSelectionRequest through the application's AsyncInvoke with both
            // arguments and unboxes the returned object as bool, so a non-bool result throws on
            // the cast.
            return (bool) MainProgram.MainApp.AsyncInvoke(HandleGpuSelectionRequest, requestCount, ownerWindow);
        }

        private static string GetRegistryValueName()
        {
            const string GpuDividerString = "|";
            const string RegistryValueBaseName = "Last selected GPUs: ";
            // Adapters with ids A and B give the name "Last selected GPUs: A|B", so adding,
            // removing or reordering adapters reads a different value and the old selection is not
            // found.
            return RegistryValueBaseName + string.Join(GpuDividerString, GetAllGpus().Select(x => x.Id));
        }

        private static void SaveGpuConfiguration(GpuInfo[] selection)
        {
            // The in-memory selection changes before the registry write, so it stays in effect
            // even if storing fails.
            currentGpus = selection;
            string registryValueName = GetRegistryValueName();
            const string gpuDividerString = "\n";
            // Ids are joined with newlines, the separator RestoreGpuConfiguration splits on.
            string gpusString = string.Join(gpuDividerString, selection.Select(x => x.Id));
            cytaRia.RegistryHelper.StoreValueForCurrentUser(registryValueName, gpusString);
        }

        private static void RestoreGpuConfiguration()
        {
            const char gpuDividerChar = '\n';
            // A missing value becomes an empty string; entries are trimmed and blank ones dropped,
            // so "A\n\nB " yields A and B.
            List<string> selectedGpuIds = RegistryHelper.RestoreStringValue(GetRegistryValueName(), String.Empty)
                .Split(gpuDividerChar).Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            // Returns early, keeping the initial selection, when AnyExact reports false for the
            // parsed ids.
            if (!selectedGpuIds.AnyExact())
                return;

            List<GpuInfo> availableGpus = GetAllGpus().ToList();
            List<GpuInfo> restoredSelection = new List<GpuInfo>();
            foreach (string id in selectedGpuIds)
            {
                // Among adapters sharing this id a default one is preferred, then a compatible
                // one; removing the match below makes a repeated id pick a different adapter each
                // time.
                var selection = availableGpus.OrderBy(x => x.IsDefault ? 0 : (x.IsCompatible ? 1 : 2)).FirstOrDefault(a => a.Id == id);
                // An unknown id, or an adapter that is neither default nor compatible, abandons
                // the whole restore rather than keeping a partial selection.
                if (selection == null || !(selection.IsDefault || selection.IsCompatible))
                    return;
                restoredSelection.Add(selection);
                availableGpus.Remove(selection);
            }

            // Accepted only if the default adapter is included and the count is 1, 2 or 4; saved
            // ids A, B, C with A default give a count of 3 and are discarded.
            if (restoredSelection.Contains(GetDefaultGpu()) && IsValidGpuCount(restoredSelection.Count))
                currentGpus = restoredSelection.ToArray();
        }

        /// <summary>
        /// Applies rules of the GPU count in one session to the provided gpu count.
        /// </summary>
        /// <param name="count">Count to process.</param>
        [Pure]
        public static bool IsValidGpuCount(int count)
        {
            // Zero, negatives, 3 and anything above 4 are rejected.
            return count == 1 || count == 2 || count == 4;
        }

        /// <summary>
        /// Applies rules of the GPU count in one session to the provided gpu array.
        /// </summary>
        private static GpuInfo[] ApplyCurrentGpuLimit(GpuInfo[] infos)
        {
            // Counts down to the largest valid count not above the length: 3 adapters keep the
            // first 2, 7 keep the first 4; an empty array or one already of valid length is
            // returned as the same instance.
            int totalCount = infos.Length;
            while (totalCount > 1 && !IsValidGpuCount(totalCount))
                totalCount--;

            return totalCount == infos.Length ? infos : infos.Take(totalCount).ToArray();
        }

        private sealed class AdapterProbe
        {
            /// <summary>
            /// Sequential layout matching the native DISPLAY_DEVICE record that EnumDisplayDevices
            /// fills; field order and sizes must stay as they are.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            internal struct DisplayDeviceInfo
            {
                /// <summary>
                /// Each buffer is a fixed block of Size bytes whose single char field sits at its
                /// start, so that field's address points at the whole buffer; with two-byte chars,
                /// 256 bytes hold 128 characters and 64 bytes hold 32.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
                [UnsafeValueType]
                public struct DeviceStringBuffer
                {
                    public char Chars;
                }

                [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
                [UnsafeValueType]
                public struct DeviceKeyBuffer
                {
                    public char Chars;
                }

                [StructLayout(LayoutKind.Sequential, Size = 64, CharSet = CharSet.Auto)]
                [UnsafeValueType]
                public struct DeviceNameBuffer
                {
                    public char Chars;
                }

                [StructLayout(LayoutKind.Sequential, Size = 256, CharSet = CharSet.Auto)]
                [UnsafeValueType]
                public struct DeviceIdBuffer
                {
                    public char Chars;
                }

                /// <summary>
                /// Must be set to the marshalled size of the struct before each EnumDisplayDevices
                /// call.
                /// </summary>
                public uint Size;
                private DeviceNameBuffer deviceName;
                private DeviceStringBuffer deviceString;
                private uint stateFlags;
                private DeviceIdBuffer deviceID;
                private DeviceKeyBuffer deviceKey;

                public unsafe string GetDeviceName()
                {
                    // new string(char*) reads up to the first null character written by the native
                    // call.
                    fixed (char* deviceName = &this.deviceName.Chars)
                    {
                        return new string(deviceName);
                    }
                }

                public unsafe string GetDeviceString()
                {
                    fixed (char* deviceString = &this.deviceString.Chars)
                    {
                        return new string(deviceString);
                    }
                }

                public uint GetStateFlags()
                {
                    ref var info = ref this;
                    return info.stateFlags;
                }

                public unsafe string GetDeviceId()
                {
                    fixed (char* deviceId = &this.deviceID.Chars)
                    {
                        return new string(deviceId);
                    }
                }

                public unsafe string GetDeviceKey()
                {
                    fixed (char* deviceKey = &this.deviceKey.Chars)
                    {
                        return new string(deviceKey);
                    }
                }
            }

            private readonly GraphicsAdapter Adapter;

            /// <summary>
            /// Searched with Array.BinarySearch, so it has to be sorted ascending.
            /// </summary>
            private static readonly int[] DefaultAmdGpuDeviceIds;

            [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
            private static extern int CM_Locate_DevNode(out int pdnDevInst, string pDeviceID, int ulFlags);

            [DllImport("setupapi.dll")]
            private static extern int CM_Open_DevNode_Key(int dnDevNode, int samDesired, int ulHardwareProfile,
                int Disposition, out IntPtr phkDevice, int ulFlags);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            private static extern bool EnumDisplayDevices([In][MarshalAs(UnmanagedType.LPTStr)] string lpDevice, uint iDevNum,
                out DisplayDeviceInfo lpDisplayDevice, uint dwFlags);

            public AdapterProbe(GraphicsAdapter adapter)
            {
                Adapter = adapter;
            }

            /// <summary>
            /// Matches one fixed vendor id and device id pair from the adapter description.
            /// </summary>
            private static bool MicrosoftBasicRenderDriverAdapterPredicate(GraphicsAdapter adapter)
            {
                const uint microsoftVendorId = 0x1414;
                const uint microsoftCompatibilityId = 0x008c;
                return adapter.Description.VendorId == microsoftVendorId &&
                       adapter.Description.DeviceId == microsoftCompatibilityId;
            }

            private static bool SoftwareAdapterPredicate(GraphicsAdapter adapter)
            {
                // Tests the bit with value 2 in the adapter description flags.
                return ((int)adapter.Description.Flags & 2) == 2;
            }

            private static bool AdapterPredicate(GraphicsAdapter adapter)
            {
                // The system default adapter is always kept, even when it carries the bit tested
                // by SoftwareAdapterPredicate.
                if (adapter.IsDefaultAdapter)
                    return true;

                return !SoftwareAdapterPredicate(adapter);
            }

            private static bool AdapterDriverPredicate(GraphicsAdapter adapter)
            {
                // Compatible only if the adapter supports feature level 11_0 and is neither the
                // fixed vendor/device pair nor flagged by SoftwareAdapterPredicate.
                if (SharpDX.Direct3D11.Device.IsSupportedFeatureLevel((SharpDX.DXGI.Adapter1)adapter,
                        SharpDX.Direct3D.FeatureLevel.Level_11_0))
                    return !MicrosoftBasicRenderDriverAdapterPredicate(adapter) && !SoftwareAdapterPredicate(adapter);

                return false;
            }

            public static List<AdapterProbe> GetAdapters()
            {
                return GraphicsAdapter.Adapters.Where(AdapterPredicate).Select(x => new AdapterProbe(x)).ToList();
            }

            /// <summary>
            /// Each optional argument overrides its detected flag when not null; with no arguments
            /// all three flags come from the adapter.
            /// </summary>
            public GpuInfo BuildGpuInfo(bool? autoPriority = null, bool? autoCompatibility = null, bool? autoDefault = null)
            {
                string gpuName = GetAdapterDescription(Adapter);
                string specName = Adapter.Description.Description;
                // Falls back to a name formatted from vendor and device ids when the description
                // is empty.
                if (string.IsNullOrEmpty(specName))
                    specName = string.Format(UiText.AdapterNameTemplate,
                        Adapter.Description.VendorId, Adapter.Description.DeviceId);

                bool auto2DPriority = AdapterDriverPredicate(Adapter);
                // Priority follows the system default adapter, while IsDefault comes from
                // IsDefaultAdapterId's vendor and device check, so the two can differ.
                bool isPriority = autoPriority ?? Adapter.IsDefaultAdapter;
                bool isCompatible = autoCompatibility ?? auto2DPriority;
                bool isDefault = autoDefault ?? IsDefaultAdapterId(Adapter);
                string[] kinectIds = GetConnectedKinects(Adapter);
                return new GpuInfo(gpuName, Adapter, specName, kinectIds, isPriority, isCompatible, isDefault);
            }

            private static string GetAdapterDescription(GraphicsAdapter adapter)
            {
                var description = adapter.Description;
                return string.Format(UiText.GpuNameTemplate, description.VendorId, description.DeviceId, description.Description);
            }

            private static bool IsDefaultAdapterId(GraphicsAdapter adapter)
            {
                const int amdVendorId = 0x1002;
                const int intelVendorId = 0x8086;
                // Adapters with the first vendor constant count as default only if their device id
                // is listed; every adapter with the second vendor constant does; all others do
                // not.
                switch (adapter.Description.VendorId)
                {
                    case amdVendorId:
                        return Array.BinarySearch(DefaultAmdGpuDeviceIds, adapter.Description.DeviceId) >= 0;
                    case intelVendorId:
                        return true;
                }

                return false;
            }

            private static string[] GetConnectedKinects(GraphicsAdapter adapter)
            {
                const uint CmLocateDevNodeNormal = 0;
                const uint GetDeviceInterfaceNameFlag = 0x00000001;

                List<string> monitors = new List<string>();

                // One entry is added per display device enumerated under each DXGI output, not one
                // per output.
                foreach (var output in ((SharpDX.DXGI.Adapter1)adapter).Outputs)
                {
                    var innerId = output.Description.DeviceName;
                    // Only outputs attached to the desktop get a resolution suffix; the rest get
                    // an empty one.
                    var monitorResolution = ((bool) output.Description.IsAttachedToDesktop)
                        ? string.Format(UiText.ParentheisedMonitorDesktopBoundsFormat,
                            output.Description.DesktopBounds.Width, output.Description.DesktopBounds.Height)
                        : string.Empty;
                    int deviceNumber = 0;
                    bool result = true;
                    // Enumeration runs from index 0 until EnumDisplayDevices returns false; the
                    // flag requests device interface names, which GetRegKeyFromDeviceId reshapes
                    // for CM_Locate_DevNode.
                    while (result)
                    {
                        var d = new DisplayDeviceInfo();
                        d.Size = (uint) Marshal.SizeOf(typeof(DisplayDeviceInfo));
                        result = EnumDisplayDevices(innerId, (uint) deviceNumber, out d, GetDeviceInterfaceNameFlag);

                        if (result)
                        {
                            // The device string stays the name whenever a later step fails.
                            string monitorName = d.GetDeviceString();
                            string key = GetRegKeyFromDeviceId(d.GetDeviceId());
                            // The do/while(false) block lets each failed native call break
                            // straight to adding the fallback name.
                            do
                            {
                                if (CM_Locate_DevNode(out var device, key, (int) CmLocateDevNodeNormal) != 0)
                                    break;
                                if (CM_Open_DevNode_Key(device, 131097, 0, 1, out var ptrKey, 0) != 0)
                                    break;
                                // Passing true makes the SafeRegistryHandle own the opened key and
                                // close it on dispose.
                                using (var regKey = new Microsoft.Win32.SafeHandles.SafeRegistryHandle(ptrKey, true))
                                {
                                    // Anything that is not a byte array yields null, which
                                    // GetEdidMonitorName rejects.
                                    var edidData =
                                        Microsoft.Win32.RegistryKey.FromHandle(regKey).GetValue(StringLookup.GetString(-2113637535)) as byte[];
                                    var edidName= GetEdidMonitorName(edidData);
                                    if (edidName != null)
                                        monitorName = edidName;
                                }
                            } while (false);

                            monitors.Add(monitorName + monitorResolution);
                        }

                        deviceNumber++;
                    }
                }

                return monitors.ToArray();
            }

            private static string GetEdidMonitorName(byte[] edidData)
            {
                // Scans the 18-byte descriptors of a base EDID block at offsets 54, 72, 90 and 108
                // for one whose bytes 0–2 and 4 are zero and whose byte 3 is 0xFC.
                const int MinimalEdidLength = 128;
                const int EndOfEdid = 126;
                const int EdidInfoOffset = 54;
                const int EdidInfoStepLength = 18;
                const int EdidInfoTextOffset = 5;
                const int EdidInfoLength = 13;
                const byte EdidMonitorNameMarkByte = 0xFC;
                const int EdidTextCodePage = 437;

                if (edidData == null || edidData.Length < MinimalEdidLength)
                    return null;

                for (int offset = EdidInfoOffset; offset < EndOfEdid; offset += EdidInfoStepLength)
                {
                    if (edidData[offset] != 0 || edidData[offset + 1] != 0 || edidData[offset + 2] != 0 ||
                        edidData[offset + 4] != 0 || edidData[offset + 3] != EdidMonitorNameMarkByte)
                        continue;

                    // An ArgumentException from decoding moves on to the next descriptor instead
                    // of failing.
                    try
                    {
                        // Decodes the 13 text bytes after the 5-byte header and cuts at the first
                        // newline; text without a newline is returned whole, trailing padding
                        // included.
                        string name = Encoding.GetEncoding(EdidTextCodePage).GetString(edidData, offset + EdidInfoTextOffset, EdidInfoLength);
                        int endIndex = name.IndexOf('\n');
                        return endIndex >= 0 ? name.Substring(0, endIndex) : name;
                    }
                    catch (ArgumentException)
                    {
                    }
                }

                // Null when the data is missing, shorter than 128 bytes or has no name descriptor,
                // so the caller keeps its fallback.
                return null;
            }

            private static string GetRegKeyFromDeviceId(string deviceId)
            {
                // Cuts from the last occurrence of one looked-up string and drops the first four
                // characters when another looked-up string leads; then every '#' becomes '\', so
                // "X#Y#Z" turns into "X\Y\Z".
                string key = deviceId;
                int suffixIndex = key.LastIndexOf(StringLookup.GetString(-2113637526));
                if (suffixIndex >= 0)
                    key = key.Substring(0, suffixIndex);
                if (key.StartsWith(StringLookup.GetString(-2113637515)))
                    key = key.Substring(4);
                key = key.Replace('#', '\\');
                return key;
            }
        }
    }
}
