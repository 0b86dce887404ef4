using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using cytaRia;
using evveTix.CharacterAnimation;

namespace App.Views;

public sealed class ActorAppearancePage : SettingsPanel, IObservableItem, IComponentConnector {
    private ProjectDocument document;

    private int actorIndex;

    private bool contentLoaded;

    public ActorAppearancePage() {
        InitializeComponent();
    }

    internal ActorAppearancePage(ProjectDocument document)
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
        string text = ResourceStrings4.GetString(-194581221);
        if (GetActorData().ActorCount != ItemCount.One) {
            text = text + ResourceStrings4.GetString(-194581214) + (actorIndex + 1) + ResourceStrings4.GetString(-194572404);
        }

        return text;
    }

    bool IObservableItem.IsActive() {
        return IsLastActor();
    }

    void IObservableItem.AddStateChanged(EventHandler handler) {
    }

    void IObservableItem.RemoveStateChanged(EventHandler handler) {
    }

    void IObservableItem.Start() {
        GetActorData().SelectedActorIndex = actorIndex;
        if (!GetActorData().IsCustomActorAppearance) {
            string directoryName = Path.GetDirectoryName(GetActorData().ProjectPath);
            string[] files;
            try {
                files = Directory.GetFiles(directoryName, ResourceStrings4.GetString(-194574538) + ModelFileTypes.MeshFileType.Extension).Concat(Directory.GetFiles(directoryName, ResourceStrings4.GetString(-194574538) + ModelFileTypes.AnimationFileType.Extension)).ToArray();
            } catch {
                return;
            }

            if (files.Length > actorIndex)
                LoadAppearance(files[actorIndex], false);
        }
    }

    IObservableItem IObservableItem.Duplicate() {
        if (IsLastActor()) return null;
        actorIndex++;
        return this;
    }

    bool IObservableItem.IsRunning() {
        return true;
    }

    void IObservableItem.AddFinished(EventHandler handler) {
    }

    void IObservableItem.RemoveFinished(EventHandler handler) {
    }

    void IObservableItem.Stop() {
        if (actorIndex > 0) {
            actorIndex--;
        }
    }

    private void OnDecreaseHeightClick(object sender, RoutedEventArgs e) {
        GetActorData().ActorHeight -= 0.01f;
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e) {
        bool? result;
        string fileName;
        using (var dialog = FileOpenDialogWrapper.Create<FileType>(ModelFileTypes.SupportedFileTypes, ResourceStrings4.GetString(-194581198))) {
            result = dialog.ShowDialog(Window.GetWindow(this));
            fileName = dialog.GetFileName();
        }

        if (result.GetValueOrDefault()) {
            LoadAppearance(fileName, true);
        }
    }

    private void LoadAppearance(string fileName, bool showErrors) {
        ActorAppearance actorAppearance;
        try {
            using var fileStream = File.OpenRead(fileName);
            actorAppearance = ActorAppearance.CreateFromStream(fileStream);
            fileStream.Close();
        } catch (Exception) {
            if (showErrors) {
                MessageDialog.ShowError(Window.GetWindow(this), ResourceStrings4.GetString(-194581147), ResourceStrings4.GetString(-194581130));
            }

            return;
        }

        GetActorData().SetSelectedActor(actorAppearance);
    }

    private bool IsLastActor() {
        return actorIndex == (int)GetActorData().ActorCount - 1;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (!contentLoaded) {
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194581097), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId) {
            case 1:
                ((Button)target).Click += OnBrowseClick;
                break;
            case 2:
                ((RepeatButton)target).Click += OnDecreaseHeightClick;
                break;
            case 3:
                ((RepeatButton)target).Click += delegate {
                    GetActorData().ActorHeight += 0.01f;
                };
                break;
            default:
                contentLoaded = true;
                break;
        }
    }
}
