using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace App.Views;

internal sealed partial class ItemHostWindow : Window, IComponentConnector
{
    private Phase phase;

    private IItemSource curDataHolder;

    internal TextBlock TitleBlock;

    internal Grid RootGrid;

    internal Image LogoImage;

    internal UserControl PageHost;

    internal Button ActionButton;

    internal Button SecondaryButton;

    private bool _contentLoaded;

    public ItemHostWindow()
    {
        InitializeComponent();
        SetPhase(Phase.Pending);
    }

    internal static bool CanShowWindow(Window p, int nSensor)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "VR3e@Yd(KV", new object[2] { p, nSensor });
    }

    internal static bool CanShowItem(Window p, OptionsRecord typ, int nSensor)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "kd7e-Yd(KY", new object[3] { p, typ, nSensor });
    }

    internal static bool CanRunWindow(Window p, int nSensor)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "\\[8fSYd(K\\", new object[2] { p, nSensor });
    }

    internal static Phase LoadPhaseFor(Window p, int nSensor)
    {
        return (Phase)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "lEn\"/Yd(K_", new object[2] { p, nSensor });
    }

    public Phase GetPhase()
    {
        return phase;
    }

    private void SetPhase(Phase phase_)
    {
        phase = phase_;
    }

    private void LoadButtonEvent(object sender, RoutedEventArgs e)
    {
        if (GetDataHolder().GetItemInfo() == IRootContent.Completed || GetDataHolder().GetItemInfo() == IRootContent.Accepted)
        {
            Close();
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            SetData(GetDataHolder().Duplicate());
            Mouse.OverrideCursor = null;
        }
        catch (Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            Mouse.OverrideCursor = null;

            MessageDialog.ShowError(ResourceStrings4.GetString(-194552319), ex.Message);
        }
    }

    private IItemSource GetDataHolder()
    {
        return curDataHolder;
    }

    private void SetData(IItemSource holder)
    {
        if (holder == null)
        {
            System.Console.Beep();
        }
        else
        {
            if (curDataHolder != null)
            {
                curDataHolder.RemoveFinished(ItemChangedEvent);
            }

            curDataHolder = holder;
            curDataHolder.AddFinished(ItemChangedEvent);
            PageHost.Content = curDataHolder;
            TitleBlock.Text = curDataHolder.GetItemName();
            ActionButton.IsEnabled = curDataHolder.IsRunning();
            switch (curDataHolder.GetItemInfo())
            {
                default:
                    throw new NotSupportedException();

                case IRootContent.Input:
                    ActionButton.Visibility = Visibility.Visible;
                    ActionButton.Content = ResourceStrings4.GetString(-194513751);
                    SecondaryButton.Visibility = Visibility.Visible;
                    break;
                case IRootContent.Completed:
                    SetPhase(Phase.Completed);
                    ActionButton.Visibility = Visibility.Visible;
                    ActionButton.Content = ResourceStrings4.GetString(-194513754);
                    SecondaryButton.Visibility = Visibility.Collapsed;
                    break;
                case IRootContent.Accepted:
                    SetPhase(Phase.Accepted);
                    ActionButton.Visibility = Visibility.Visible;
                    ActionButton.Content = ResourceStrings4.GetString(-194513743);
                    SecondaryButton.Visibility = Visibility.Collapsed;
                    break;
                case IRootContent.Processing:
                    ActionButton.Visibility = Visibility.Collapsed;
                    SecondaryButton.Visibility = Visibility.Visible;
                    break;
            }

            curDataHolder.Start();
        }
    }

    private void ItemChangedEvent(object sender, EventArgs e)
    {
        if (GetDataHolder().GetItemInfo() == IRootContent.Processing)
        {
            if (GetDataHolder().IsRunning())
            {
                LoadButtonEvent(ActionButton, new RoutedEventArgs());
            }
        }
        else
        {
            ActionButton.IsEnabled = GetDataHolder().IsRunning();
        }
    }

    private void AddTitle(string title)
    {
        if (!string.IsNullOrEmpty(title))
        {
            Title = title + ResourceStrings4.GetString(-194553258) + Title;
        }
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194513715), UriKind.Relative);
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
                TitleBlock = (TextBlock)target;
                break;
            case 2:
                RootGrid = (Grid)target;
                break;
            case 3:
                LogoImage = (Image)target;
                break;
            case 4:
                PageHost = (UserControl)target;
                break;
            case 5:
                ActionButton = (Button)target;
                ActionButton.Click += LoadButtonEvent;
                break;
            case 6:
                SecondaryButton = (Button)target;
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }
}
