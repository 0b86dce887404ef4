using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Views;

internal sealed class ImportBvhWin : HelpPanel, IItemSource, IComponentConnector
{
    private readonly int nSensor;

    internal TextBox txtFilePath;

    internal RadioButton BasicOption;

    internal RadioButton AdvancedOption;

    private bool _contentLoaded;

    public ImportBvhWin(int nSensor_)
    {
        nSensor = nSensor_;
        InitializeComponent();
    }

    IRootContent IItemSource.GetItemInfo()
    {
        return IRootContent.Input;
    }

    string IItemSource.GetItemName()
    {
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "oX)'9Yd(KT", new object[1] { this });
    }

    void IItemSource.Start()
    {
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), "\\$WTQYd(KQ", new object[1] { this });
    }

    IItemSource IItemSource.Duplicate()
    {
        if (AdvancedOption.IsChecked.GetValueOrDefault())
        {
            return new PasteSanitizerPage(nSensor);
        }

        return new ConfirmationPage(nSensor);
    }

    bool IItemSource.IsRunning()
    {
        return true;
    }

    void IItemSource.AddFinished(EventHandler value)
    {
    }

    void IItemSource.RemoveFinished(EventHandler value)
    {
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194513843), UriKind.Relative);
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
                txtFilePath = (TextBox)target;
                break;
            case 2:
                BasicOption = (RadioButton)target;
                break;
            case 3:
                AdvancedOption = (RadioButton)target;
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }
}
