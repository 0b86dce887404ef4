using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using cytaRia;
using cytaRia.Platform;
using evveTix.SharpDXIntegration;
using zensaNix;
using SharpDX.DXGI;

namespace App.Views;

public sealed class ErrorReportWindow : Window, IComponentConnector
{
    private TextBlock textReportToMail;

    private TextBox textInfo;

    private bool _contentLoaded;

    private ErrorReportWindow()
    {
        InitializeComponent();
    }

    public static void ShowReport(Window owner, Exception e, string sSource)
    {
        bool flag = false;
        string text = Generate(e, sSource);
        try
        {
            flag = ClipboardHelper.TrySetText(text);
        }
        catch
        {
            flag = false;
        }

        var errorReportWin = new ErrorReportWindow
        {
            Owner = owner
        };
        errorReportWin.textInfo.Text = text;
        if (flag)
        {
            errorReportWin.textReportToMail.Text += ResourceStrings4.GetString(-194589482);
        }

        errorReportWin.ShowDialog();
    }

    private static string Generate(Exception e, string sSource)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194588874), Assembly.GetExecutingAssembly().GetName().Version, sSource ?? ResourceStrings4.GetString(-194588817));
        stringBuilder.AppendLine();
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(ResourceStrings4.GetString(-194588801));
        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194588799), Environment.OSVersion, Environment.Is64BitOperatingSystem ? ResourceStrings4.GetString(-194588765) : ResourceStrings4.GetString(-194588758));
        stringBuilder.AppendLine();
        int? release = EnvironmentHelper.GetNetFrameworkRelease();
        object frameworkVersion;
        if (release.HasValue)
        {
            frameworkVersion = EnvironmentHelper.GetNetFrameworkVersionFromRelease(release.Value);
            if (frameworkVersion == null)
            {
                frameworkVersion = string.Format(ResourceStrings4.GetString(-194588740), Environment.Version, release);
            }
        }
        else
        {
            frameworkVersion = Environment.Version;
        }

        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194588732), frameworkVersion);
        stringBuilder.AppendLine();
        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194588716), Environment.ProcessorCount);
        stringBuilder.AppendLine();
        PrintGpuInfo(stringBuilder);
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(ResourceStrings4.GetString(-194588679));
        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194588681), GCSettings.IsServerGC ? ResourceStrings4.GetString(-194589139) : ResourceStrings4.GetString(-194589157), GCSettings.LatencyMode);
        stringBuilder.AppendLine();
        stringBuilder.AppendFormat(ResourceStrings4.GetString(-194589126), Environment.Is64BitProcess ? ResourceStrings4.GetString(-194588765) : ResourceStrings4.GetString(-194588758));
        stringBuilder.AppendLine();
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(ResourceStrings4.GetString(-194589116));
        stringBuilder.Append(e.ToString());
        return stringBuilder.ToString();
    }

    private static void PrintGpuInfo(StringBuilder outText)
    {
        outText.AppendLine(ResourceStrings4.GetString(-194589100));
        try
        {
            foreach (GpuInfo gpu in GpuCatalog.GetAllAdapters())
            {
                AdapterDescription1 description = gpu.Adapter.Description;
                outText.AppendFormat(ResourceStrings4.GetString(-194589061), gpu.Name, description.VendorId, description.DeviceId, 
                    description.SubsystemId, description.Revision);
                outText.AppendLine();
                outText.AppendFormat(ResourceStrings4.GetString(-194588991), Formatter.ToYesNo(gpu.IsDefault), Formatter.ToYesNo(gpu.IsIntegrated),
                    Formatter.ToYesNo(gpu.IsCompatible), Formatter.ToYesNo(GpuCatalog.GetSelectedAdapters().Contains(gpu)));
                outText.AppendLine();
                outText.AppendFormat(ResourceStrings4.GetString(-194590437), Formatter.RoundByteLength((long)description.DedicatedVideoMemory, true), 
                    Formatter.RoundByteLength((long)description.DedicatedSystemMemory, true), Formatter.RoundByteLength((long)description.SharedSystemMemory, true));
                outText.AppendLine();
                outText.Append(ResourceStrings4.GetString(-194590368));
                string separator = ResourceStrings4.GetString(-194553258);
                for (int i = 0; i < gpu.Adapter.OutputsCount; i++)
                {
                    SharpDX.Toolkit.Graphics.GraphicsOutput output = gpu.Adapter.GetOutputAt(i);
                    SharpDX.Toolkit.Graphics.DisplayMode currentDisplayMode = output.CurrentDisplayMode;
                    outText.AppendFormat(ResourceStrings4.GetString(-194590345), separator, output.Name, currentDisplayMode.Width,
                        currentDisplayMode.Height, ((double)currentDisplayMode.RefreshRate.Numerator / currentDisplayMode.RefreshRate.Denominator), currentDisplayMode.Format);
                    separator = ResourceStrings4.GetString(-194572445);
                }
                outText.AppendLine();
            }
        }
        catch
        {
            outText.AppendLine();
            outText.AppendLine(ResourceStrings4.GetString(-194590295));
        }
    }

    private void CloseEvent(object sender, RoutedEventArgs e)
    {
        Close();
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194590262), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                textReportToMail = (TextBlock)target;
                break;
            case 2:
                ((Button)target).Click += CloseEvent;
                break;
            case 3:
                textInfo = (TextBox)target;
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }
}
