/*
 * Builds a plain-text error report and shows it in a modal window. ShowError gets the report from
 * BuildReport, which writes a version and context header, then OS, runtime and CPU lines, a GPU
 * section from AppendGpuInfo, GC and process bitness, and finally the exception text. ShowError
 * then tries to copy the report to the clipboard, and it extends the window's message only if the
 * copy succeeds. Every label and format string comes from StringTable.pxg lookups.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class ErrorReportWindow : Window
    {
        /// <summary>
        /// The constructor is private, so instances come only from ShowError.
        /// </summary>
        private ErrorReportWindow()
        {
            this.InitializeComponent();
        }

        public static void ShowError(Window owner, Exception exception, string context)
        {
            // copied is false when the clipboard helper throws, so a clipboard failure never stops
            // the dialog from appearing.
            bool copied;
            string report = ErrorReportWindow.BuildReport(exception, context);
            try
            {
                copied = zensaNix.ClipboardHelper.TrySetText(report);
            }
            catch
            {
                copied = false;
            }

            ErrorReportWindow window = new ErrorReportWindow();
            window.Owner = owner;
            window.ReportTextBox.Text = report;
            if (copied)
            {
                // The extra text is added to the existing message only when the copy reported
                // success.
                window.MessageText.Text += StringTable.pxg(1110991978);
            }

            // Blocks the caller until the user closes the window.
            window.ShowDialog();
        }

        private static string BuildReport(Exception exception, string context)
        {
            StringBuilder builder = new StringBuilder();
            // A null context is replaced by a fallback string, and the version is read from the
            // assembly that contains this code.
            builder.AppendFormat(StringTable.pxg(1110991882), Assembly.GetExecutingAssembly().GetName().Version, context ?? StringTable.pxg(1110992883));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(StringTable.pxg(1110992835));
            // The same pair of strings labels OS bitness here and process bitness further down.
            builder.AppendFormat(StringTable.pxg(1110992853), Environment.OSVersion, Environment.Is64BitOperatingSystem ? StringTable.pxg(1110992823) : StringTable.pxg(1110992814));
            builder.AppendLine();
            builder.AppendFormat(StringTable.pxg(1110992768), Environment.Version);
            builder.AppendLine();
            builder.AppendFormat(StringTable.pxg(1110992784), Environment.ProcessorCount);
            builder.AppendLine();
            AppendGpuInfo(builder);
            builder.AppendLine();
            builder.AppendLine(StringTable.pxg(1110992741));
            builder.AppendFormat(StringTable.pxg(1110992755), GCSettings.IsServerGC ? StringTable.pxg(1110992729) : StringTable.pxg(1110992711), GCSettings.LatencyMode);
            builder.AppendLine();
            builder.AppendFormat(StringTable.pxg(1110992678), Environment.Is64BitProcess ? StringTable.pxg(1110992823) : StringTable.pxg(1110992814));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine(StringTable.pxg(1110992640));
            // exception.ToString() includes the type, message, inner exceptions and stack trace,
            // and a null exception throws here.
            builder.Append(exception.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Any exception while enumerating GPUs or outputs ends the section with an error line, and
        /// the lines already written for earlier GPUs stay in the report.
        /// </summary>
        private static void AppendGpuInfo(StringBuilder builder)
        {
            builder.AppendLine(StringTable.pxg(1110992656));
            try
            {
                foreach (var gpu in GpuCatalog.oix())
                {
                    SharpDX.DXGI.AdapterDescription1 description = gpu.Adapter.Description;
                    builder.AppendFormat(StringTable.pxg(1110992615), gpu.Name, description.VendorId, description.DeviceId, description.SubsystemId, description.Revision);
                    builder.AppendLine();
                    // The fourth flag records whether this GPU is in the collection returned by
                    // GpuCatalog.ojb().
                    builder.AppendFormat(StringTable.pxg(1110992573), cytaRia.Formatter.ToYesNo(gpu.IsDefault), cytaRia.Formatter.ToYesNo(gpu.IsIntegrated), cytaRia.Formatter.ToYesNo(gpu.IsCompatible), cytaRia.Formatter.ToYesNo(GpuCatalog.ojb().Contains(gpu)));
                    builder.AppendLine();
                    builder.AppendFormat(StringTable.pxg(1110992455), cytaRia.Formatter.RoundByteLength((long)description.DedicatedVideoMemory, true), cytaRia.Formatter.RoundByteLength((long)description.DedicatedSystemMemory, true), cytaRia.Formatter.RoundByteLength((long)description.SharedSystemMemory, true));
                    builder.AppendLine();
                    // The separator starts as one string and is replaced after the first output,
                    // so all outputs share one line: with three outputs, the first gets the
                    // initial prefix and the next two get the second.
                    string separator = StringTable.pxg(1111048275);
                    builder.Append(StringTable.pxg(1110992412));
                    for (int index = 0; index < gpu.Adapter.OutputsCount; index++)
                    {
                        SharpDX.Toolkit.Graphics.GraphicsOutput output = gpu.Adapter.GetOutputAt(index);
                        SharpDX.Toolkit.Graphics.DisplayMode mode = output.CurrentDisplayMode;
                        // The refresh rate is computed as a double quotient, for example
                        // 60000/1001 ≈ 59.94. A zero denominator gives Infinity or NaN instead of
                        // throwing.
                        builder.AppendFormat(StringTable.pxg(1110993395), separator, output.Name, mode.Width, mode.Height, (double)mode.RefreshRate.Numerator / (double)mode.RefreshRate.Denominator, mode.Format);
                        separator = StringTable.pxg(1111069976);
                    }

                    builder.AppendLine();
                }
            }
            catch
            {
                // The first AppendLine ends any partly written output line before the error
                // message.
                builder.AppendLine();
                builder.AppendLine(StringTable.pxg(1110993365));
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
