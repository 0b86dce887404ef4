using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using ixmeDex.NewProjectWizard;

namespace App.Views;

public sealed class FovModePage : SettingsPanel, IObservableItem, IComponentConnector {
    private ProjectDocument document;

    private bool contentLoaded;

    public FovModePage() {
        InitializeComponent();
    }

    internal FovModePage(ProjectDocument document)
        : this() {
        SetActorData(document);
        DataContext = document;
    }

    internal ProjectDocument GetActorData() {
        return document;
    }

    private void SetActorData(ProjectDocument value) {
        document = value;
    }

    string IObservableItem.GetLabel2() {
        return ResourceStrings4.GetString(-194581318);
    }

    bool IObservableItem.IsActive() {
        return true;
    }

    void IObservableItem.AddStateChanged(EventHandler handler) {
    }

    void IObservableItem.RemoveStateChanged(EventHandler handler) {
    }

    void IObservableItem.Start() {
        GetActorData().FovMode = FovMode.PsEyeWide;
    }

    IObservableItem IObservableItem.Duplicate() {
        return null;
    }

    bool IObservableItem.IsRunning() {
        return true;
    }

    void IObservableItem.AddFinished(EventHandler handler) {
    }

    void IObservableItem.RemoveFinished(EventHandler handler) {
    }

    void IObservableItem.Stop() {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (!contentLoaded) {
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194581283), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        contentLoaded = true;
    }
}
