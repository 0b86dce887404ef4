/*
 * Builds a plain-text diagnostic report for an exception and shows it in a modal window owned by
 * the caller's window. ShowReport is the only entry point, since the constructor is private: it
 * calls BuildReport, tries to copy the result to the clipboard, then fills the text box and shows
 * the dialog. BuildReport writes sections in a fixed order: the assembly version and context, then
 * OS, runtime and processor count, then the GPU details from AppendGpuInfo, then GC and process
 * bitness, and finally the full exception text. A failed clipboard copy never blocks the dialog;
 * it only leaves out the extra message line.
 */
using cytaRia;
using cytaRia.Platform;
using evveTix.SharpDXIntegration;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using zensaNix;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;

namespace App.CameraControls
{
    public sealed partial class ErrorReportWindow : Window
    {
        private ErrorReportWindow()
        {
            this.InitializeComponent();
        }

        public static void ShowReport(Window owner, Exception exception, string context)
        {
            bool flag;
            string text = ErrorReportWindow.BuildReport(exception, context);
            // Any exception from the copy is swallowed and counted as a failed copy, so the report
            // is still shown.
            try
            {
                flag = ClipboardHelper.TrySetText(text);
            }
            catch
            {
                flag = false;
            }
            ErrorReportWindow errorReportWindow = new ErrorReportWindow
            {
                Owner = owner
            };
            errorReportWindow.ReportTextBox.Text = text;
            // The message text is extended only when the copy succeeded, so it never claims the
            // report is on the clipboard when it is not.
            if (flag)
            {
                errorReportWindow.MessageText.Text += StringTable.dqn(563297350);
            }
            // ShowDialog blocks the caller until the window is closed.
            errorReportWindow.ShowDialog();
        }

        private static string BuildReport(Exception exception, string context)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // A null context is replaced by a string-table fallback, so the header line is always
            // written.
            stringBuilder.AppendFormat(StringTable.dqn(563297510), Assembly.GetExecutingAssembly().GetName().Version, context ?? StringTable.dqn(563297489));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(StringTable.dqn(563297441));
            stringBuilder.AppendFormat(StringTable.dqn(563297459), Environment.OSVersion, Environment.Is64BitOperatingSystem ? StringTable.dqn(563297429) : StringTable.dqn(563297434));
            stringBuilder.AppendLine();
            // The runtime value is resolved in three steps: with no release number it is
            // Environment.Version; otherwise the number is mapped to a name; if that mapping
            // returns null, both Environment.Version and the raw release number are formatted
            // together, so an unrecognised release still appears in the report.
            int? netFrameworkRelease = EnvironmentHelper.GetNetFrameworkRelease();
            object obj;
            if (netFrameworkRelease == null)
            {
                obj = Environment.Version;
            }
            else
            {
                obj = EnvironmentHelper.GetNetFrameworkVersionFromRelease(netFrameworkRelease.Value);
                if (obj == null)
                {
                    obj = string.Format(StringTable.dqn(563297644), Environment.Version, netFrameworkRelease);
                }
            }
            object obj2 = obj;
            stringBuilder.AppendFormat(StringTable.dqn(563297652), obj2);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat(StringTable.dqn(563297604), Environment.ProcessorCount);
            stringBuilder.AppendLine();
            StringBuilder stringBuilder2 = stringBuilder;
            ErrorReportWindow.AppendGpuInfo(stringBuilder2);
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(StringTable.dqn(563297579));
            StringBuilder stringBuilder3 = stringBuilder;
            string format = StringTable.dqn(563297593);
            object arg;
            // This line records whether server or workstation GC is in use, along with the current
            // latency mode.
            if (GCSettings.IsServerGC)
            {
                arg = StringTable.dqn(563297567);
            }
            else
            {
                arg = StringTable.dqn(563297549);
            }
            stringBuilder3.AppendFormat(format, arg, GCSettings.LatencyMode);
            stringBuilder.AppendLine();
            // This records the process bitness, which is separate from the OS bitness above; a
            // 32-bit process on a 64-bit OS shows different labels on the two lines.
            stringBuilder.AppendFormat(StringTable.dqn(563297770), Environment.Is64BitProcess ? StringTable.dqn(563297429) : StringTable.dqn(563297434));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(StringTable.dqn(563297780));
            // The exception must not be null, or this throws NullReferenceException; ToString
            // includes the stack trace and any inner exceptions.
            stringBuilder.Append(exception.ToString());
            return stringBuilder.ToString();
        }

        private static void AppendGpuInfo(StringBuilder builder)
        {
            // Any exception while listing adapters or outputs ends the listing, and a closing line
            // is appended in the catch. Lines already written for earlier GPUs are kept.
            builder.AppendLine(StringTable.dqn(563297732));
            try
            {
                foreach (GpuInfo gpuInfo in GpuManager.agoh())
                {
                    AdapterDescription1 description = gpuInfo.Adapter.Description;
                    builder.AppendFormat(StringTable.dqn(563297709), new object[]
                    {
                        gpuInfo.Name,
                        description.VendorId,
                        description.DeviceId,
                        description.SubsystemId,
                        description.Revision
                    });
                    builder.AppendLine();
                    builder.AppendFormat(StringTable.dqn(563294835), new object[]
                    {
                        gpuInfo.IsDefault.ToYesNo(),
                        gpuInfo.IsIntegrated.ToYesNo(),
                        gpuInfo.IsCompatible.ToYesNo(),
                        GpuManager.agol().Contains(gpuInfo).ToYesNo()
                    });
                    builder.AppendLine();
                    // The three memory sizes are cast to long before RoundByteLength formats them.
                    builder.AppendFormat(StringTable.dqn(563294733), ((long)description.DedicatedVideoMemory).RoundByteLength(true), ((long)description.DedicatedSystemMemory).RoundByteLength(true), ((long)description.SharedSystemMemory).RoundByteLength(true));
                    builder.AppendLine();
                    builder.Append(StringTable.dqn(563294928));
                    string text = StringTable.dqn(563275908);
                    // The first output is prefixed with one string and each later output with
                    // another, set after every pass.
                    int num = 0;
                    while (num < gpuInfo.Adapter.OutputsCount)
                    {
                        GraphicsOutput outputAt = gpuInfo.Adapter.GetOutputAt(num);
                        DisplayMode currentDisplayMode = outputAt.CurrentDisplayMode;
                        // The refresh rate is computed as a double ratio, for example 60000 / 1001
                        // ≈ 59.94.
                        builder.AppendFormat(StringTable.dqn(563294905), new object[]
                        {
                            text,
                            outputAt.Name,
                            currentDisplayMode.Width,
                            currentDisplayMode.Height,
                            (double)currentDisplayMode.RefreshRate.Numerator / (double)currentDisplayMode.RefreshRate.Denominator,
                            currentDisplayMode.Format
                        });
                        text = StringTable.dqn(563260503);
                        num++;
                    }
                    builder.AppendLine();
                }
            }
            catch
            {
                // The blank line ends any partly written line before the failure note is added.
                builder.AppendLine();
                builder.AppendLine(StringTable.dqn(563294875));
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
