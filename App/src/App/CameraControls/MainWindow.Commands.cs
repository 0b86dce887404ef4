namespace App.CameraControls {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using cytaRia;
using zensaNix;
using SharpDX.Toolkit.Graphics;
using evveTix.Video;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation;
using evveTix.SharpDXIntegration;

internal sealed partial class MainWindow : IComponentConnector {

	void SaveProject(object sender, RoutedEventArgs e) {
        var request = new ExportRequest();
        request.Owner = this;
        var playing = mocapContext.IsPlaying;
        mocapContext.PauseAnimation();
        var projectFileType = mocapContext.Project.GetProjectFileType();
        if (projectFileType == null) { Console.Beep(); return; }
        if (mocapContext.CanSaveProject()) {
            bool? result;
            using (FileSaveDialog dialog = FileSaveDialog.Create(projectFileType, ResourceStrings.GetString(563282541))) {
                dialog.SetFileName(mocapContext.Project.GetSuggestedFileName());
                result = dialog.ShowDialog(this);
                request.FilePath = dialog.GetFileName();
            }
            if (result == true) {
			    BusyActionRunner.Run(request.Save, ResourceStrings.GetString(563297028), true, true);
			    AddToRecentFiles(mocapContext.Project.ProjectPath);
            }
        }
        if (playing) mocapContext.ResumeAnimation(false);
    }

    void StopPreview(object sender, RoutedEventArgs e) {
		if (!ConfirmDiscardChanges()) return;
        mocapContext.StopPlayback(false);
    }

    void LoadMotionFile(object sender, RoutedEventArgs e) {
		if (!ConfirmDiscardChanges()) return;
		bool? result;
		string fileName;
		using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(FileTypeCatalog.MotionFiles, ResourceStrings.GetString(563282503))) {
	    	result = dialog.ShowDialog(this);
		    fileName = dialog.GetFileName();
		}
    	if (result==true) {
    		ImportProject(fileName);
		}
    }

    void NavigateTimelinePrevious(object sender, RoutedEventArgs e) {
        TimelinePanel2.OnPreviousClick(sender, e);
    }

    void NavigateTimelineNext(object sender, RoutedEventArgs e) {
        TimelinePanel2.OnNextClick(sender, e);
    }

    void PlayTimelineClip(object sender, ExecutedRoutedEventArgs e) {
        TimelinePanel2.PlayClip(e.Parameter as TimelineClip);
    }

    void ExportClip(object sender, ExecutedRoutedEventArgs e) {
        var targetClip = e.Parameter as TimelineClip;
        if (targetClip == null) return;
        EncodeClipVideo(targetClip, false);
    }

    void CanExecuteVideoCommand(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = mocapContext != null && mocapContext.IsVideoOpen;

    void EncodeClipVideo(TimelineClip targetClip, bool isPreview) {
        var request = new ClipExportRequest();
        request.Owner = this;
        if (mocapContext == null || !mocapContext.IsVideoOpen) return;
        var aviEncodingSettings = VideoEncodingDialog.EditSettings(this);
        if (aviEncodingSettings == null) return;
        string trp;
        bool? result;
        using (FileSaveDialog dialog = FileSaveDialog.Create(VideoFormats.Avi, ResourceStrings.GetString(563282492))) {
            trp = mocapContext.GetMovieName(targetClip);
            dialog.SetFileName(VideoFormats.Avi.SetExtension(trp + ResourceStrings.GetString(563274357)));
            result = dialog.ShowDialog(this);
            request.FilePath = dialog.GetFileName();
        }
        if (result == true) {
            LockResizeOnWindows8();
            try {
                if (!isPreview) mocapContext.AsyncSaveVideoSequence(request.FilePath, targetClip, aviEncodingSettings, request.OnCompleted);
                else mocapContext.AsyncPreviewVideoSequence(request.FilePath, targetClip, aviEncodingSettings);
            } catch (Exception error) {
                RefreshResizeMode();
                string message = string.Format(ResourceStrings.GetString(563296633), request.FilePath, error.UnwrapOne().Message);
                DialogService.ShowError(this, ResourceStrings.GetString(563319539), message);
            }                    
        }
    }
    
    void ExportClipDirect(object sender, ExecutedRoutedEventArgs e) {
        var targetClip = e.Parameter as TimelineClip;
        if (targetClip == null) return;
        EncodeClipVideo(targetClip, true);
    }

    void ShowFileContextMenu(string filePath) {
        var extension = Path.GetExtension(filePath);
        bool hasOpenCommand = RegistryHelper.GetExtensionOpenCommand(extension) != null;
        var options = new DialogService.ConfirmDialogBuilder();
        options.SetCaption(ResourceStrings.GetString(563282452));
        options.SetInstruction(ResourceStrings.GetString(563282681));
        options.SetContent(string.Format(ResourceStrings.GetString(563282631), filePath));
        IList<DialogService.DialogButton> buttons = options.GetButtons();
        DialogService.DialogButton openButton;
        if (!hasOpenCommand) {
            openButton = new DialogService.DialogButton();
            openButton.SetText(ResourceStrings.GetString(563295438));
            openButton.SetHelpText(string.Format(ResourceStrings.GetString(563295451), extension));
            openButton.IsEnabled = false;
        } else openButton = new DialogService.DialogButton(ResourceStrings.GetString(563295438), ResourceStrings.GetString(563282565));
        buttons.Add(openButton);
        options.GetButtons().Add(new DialogService.DialogButton(ResourceStrings.GetString(563295604), ResourceStrings.GetString(563282806)));
        options.GetButtons().Add(new DialogService.DialogButton(ResourceStrings.GetString(563295499), ResourceStrings.GetString(563282727)));
        options.GetButtons().Add(DialogService.DialogButton.CreateCancelButton(ResourceStrings.GetString(563295710), ResourceStrings.GetString(563295660)));
        var choice = DialogService.Show(options);
        if (choice == null) return;
        switch (choice.Value) {
            case 0: FileUtils.OpenByOS(filePath); return;
            case 1: FileUtils.OpenContainingFolder(filePath); return;
            case 2: ClipboardHelper.TrySetText(filePath); return;
            default: return;
        }
    }

    void CloseWindow(object sender, RoutedEventArgs e) {
        Close();
    }
        
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
		if (!ConfirmDiscardChanges()) {
		    e.Cancel = true;
		}
		if (!e.Cancel) {
    		ApplicationHost.GetInstance().GetExtensions().OnAppExiting();
    		SyncRecentFiles();
		}
		base.OnClosing(e);
	}

    void CopyPose(PoseData pose) {
        if (pose != null && ClipboardHelper.TrySetCustomData<PoseData>(pose)) {
            return;
        }
        Console.Beep();
    }
    PoseData GetPoseFromClipboard() {
        ClipboardHelper.TryGetCustomData<PoseData>(out PoseData result);
        return result;
    }
    void CopySelectedPose(object sender, RoutedEventArgs e) {
        var pd = mocapContext.GetIKPose();
        CopyPose(pd);
    }
    void CopyPoseFiltered(object sender, RoutedEventArgs e) {
        var pd = mocapContext.GetMocapPose(true, false);
        CopyPose(pd);
    }
    void CopyPoseFull(object sender, RoutedEventArgs e) {
        var pd = mocapContext.GetMocapPose(true, true);
        CopyPose(pd);
    }
    void CopyPoseRelative(object sender, RoutedEventArgs e) {
        var pd = mocapContext.GetMocapPose(false, true);
        CopyPose(pd);
    }
    void PastePose(object sender, RoutedEventArgs e) {
        var pd = GetPoseFromClipboard();
        if (pd != null) {
            if (mocapContext.SetFootPosition(pd)) return;
        }
        Console.Beep();
    }
    void PastePoseAlternate(object sender, RoutedEventArgs e) {
        var pd = GetPoseFromClipboard();
        if (pd != null) {
            if (mocapContext.ApplyPoseRotation(pd)) return;
        }
        Console.Beep();
    }

    #region undo/redo
    void UndoLastEdit(object sender, ExecutedRoutedEventArgs e) {
        mocapContext.PerformUndo();
    }
    void RedoLastEdit(object sender, ExecutedRoutedEventArgs e) {
        mocapContext.PerformRedo();
    }
	#endregion

    void ClearSelection(object sender, RoutedEventArgs e) {
        mocapContext.ClearSelection();
    }
    void DeleteSelection(object sender, RoutedEventArgs e) {
        mocapContext.DeleteSelection();
    }

    public bool IsVideoOpen {
		get {
			return (bool)GetValue(IsBusyProperty);
		}
		private set {
			SetValue(isBusyPropertyKey, value);
		}
	}

    #region Frames And Bitmaps

    void CopyPreviewImage(object sender, RoutedEventArgs e) {
		var image = mocapContext.RenderPreviewImage();
		if (image == null || !ClipboardHelper.TrySetImage(image)) {
    		Console.Beep();
		}
    }
    void CopyBackgroundImage(object sender, RoutedEventArgs e) {
        BitmapSource image = mocapContext != null && mocapContext.Scene != null && mocapContext.Scene.PrimaryBackground != null && mocapContext.Scene.CurrentCameraIndex >= 0 && mocapContext.Scene.PrimaryBackground.Length > mocapContext.Scene.CurrentCameraIndex
            ? BitmapTextureConverter.Convert(mocapContext.Scene.PrimaryBackground[mocapContext.Scene.CurrentCameraIndex])
            : null;
		if (image == null || !ClipboardHelper.TrySetImage(image)) {
    		Console.Beep();
		}
    }
	#endregion

    void RunToolOne(object sender, RoutedEventArgs e) {
        object[] args = new object[] { this, sender, e };
        ScriptEngine engine = EmbeddedResources.GetScriptEngine();
        Stream stream = EmbeddedResources.GetScriptStream();
        engine.Execute(stream, "eOr.m7n,p8", args);
    }
    void RunToolTwo(object sender, RoutedEventArgs e) {
        object[] args = new object[] { this, sender, e };
        ScriptEngine engine = EmbeddedResources.GetScriptEngine();
        Stream stream = EmbeddedResources.GetScriptStream();
        engine.Execute(stream, "79;`>7n,p8", args);
    }
    void RunToolThree(object sender, RoutedEventArgs e) {
        object[] args = new object[] { this, sender, e };
        ScriptEngine engine = EmbeddedResources.GetScriptEngine();
        Stream stream = EmbeddedResources.GetScriptStream();
        engine.Execute(stream, "WDl,J7n,p8", args);
    }
    void RunToolFour(object sender, RoutedEventArgs e) {
        object[] args = new object[] { this, sender, e };
        ScriptEngine engine = EmbeddedResources.GetScriptEngine();
        Stream stream = EmbeddedResources.GetScriptStream();
        engine.Execute(stream, ",?[8s7n,p8", args);
    }

    void ImportProjectFile(object sender, RoutedEventArgs e) {
        string fileName;
        bool? result;
        using (FileSaveDialog dialog = FileSaveDialog.Create(ProjectFileTypes.ProjectFile, ResourceStrings.GetString(563282918))) {
            string movieName = mocapContext.GetMovieName(null);
            dialog.SetFileName(ProjectFileTypes.ProjectFile.SetExtension(movieName));
            result = dialog.ShowDialog(this);
            fileName = dialog.GetFileName();
        }
        if (result == true) {
            try {
                mocapContext.Project.WriteFile(fileName, true);
            } catch (Exception err) {
                string message = string.Format(ResourceStrings.GetString(563336159), fileName, err.UnwrapOne().Message);
                DialogService.ShowError(this, ResourceStrings.GetString(563282848), message);
            }
        }
    }

    void ImportAnimationFile(object sender, RoutedEventArgs e) {
        string fileName;
        bool? result;
        using (FileSaveDialog dialog = FileSaveDialog.Create<FileType>(ProjectFileTypes.AnimationFiles, ResourceStrings.GetString(563282868))) {
            string movieName = mocapContext.GetMovieName(null);
            dialog.SetFileName(ProjectFileTypes.AnimationFile.SetExtension(movieName));
            result = dialog.ShowDialog(this);
            fileName = dialog.GetFileName();
        }
        if (result == true) {
            try {
                mocapContext.Project.WriteFile(fileName, false);
            } catch (Exception err) {
                string message = string.Format(ResourceStrings.GetString(563336159), fileName, err.UnwrapOne().Message);
                DialogService.ShowError(this, ResourceStrings.GetString(563282028), message);
            }
        }
    }

    void BrowseForFile(object sender, RoutedEventArgs e) {
		bool? result;
		string fileName;
		using (FileOpenDialog dialog = FileOpenDialog.Create<FileType>(ProjectFileTypes.SupportedFiles, ResourceStrings.GetString(563282036))) {
	    	result = dialog.ShowDialog(this);
		    fileName = dialog.GetFileName();
		}
    	if (result==true) {
    		LoadFile(fileName);
		}
    }

    void LoadFile(string fileName) {
        if (!SelectTabItem(FileTab)) {
            Console.Beep();
            return;
        }
        try {
            mocapContext.LoadFile(fileName);
            RefreshSceneViews();
        } catch (Exception err) {
            string message = string.Format(ResourceStrings.GetString(563336159), fileName, err.UnwrapOne().Message);
            DialogService.ShowError(this, ResourceStrings.GetString(563336113), message);
        }
    }
    
	void OnSceneZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
		mocapContext.Scene.RefreshVisualOffsets();
        mocapContext.AnimationEditor.RefreshTimelineControls();
	}

    void OnTimelineScrollChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
        if (mocapContext == null) return; 
        mocapContext.Scene.UpdateScrollPosition();
        mocapContext.Scene.InvalidateView();
        mocapContext.AnimationEditor.RefreshTimelineControls();
    }

    void ShowMotionPanel(string fileName) {
        if (!SelectTabItem(AnalysisTab)) {
            Console.Beep();
            return;
        }
        MotionPanel2.OpenFile(fileName);
    }
    void ShowTrackPanel(string fileName) {
        if (!SelectTabItem(TrackTab)) {
            Console.Beep();
            return;
        }
        TrackPanel.OpenBatchFile(fileName);
    }
    void ShowClipPanel(string fileName) {
        if (!SelectTabItem(acaa)) {
            Console.Beep();
            return;
        }
        TrackPanel.OpenBatchFile(fileName);
    }
    void OpenHelpPage(object sender, RoutedEventArgs e) {
    	Process.Start(new ProcessStartInfo(ResourceStrings.GetString(563281978)));
    }
    void OpenSupportPage(object sender, RoutedEventArgs e) {
    	Process.Start(new ProcessStartInfo(ResourceStrings.GetString(563281944)));
    }
    void RunPrimaryAction(object sender, RoutedEventArgs e) {
    	StartBlobDisplayChart();
    }
    void RunSecondaryAction(object sender, RoutedEventArgs e) {
    	StartNodeDisplayChart();
    }

    void ResetScene(object sender, RoutedEventArgs e) {
        mocapContext.ResetScene();
    }

    void ToggleSelectedMode(object sender, RoutedEventArgs e) {
        if (mocapContext.AnimationEditor.GetMode() != AnimationMode.None) {
            selectedMode = mocapContext.AnimationEditor.GetMode();
            mocapContext.AnimationEditor.SetMode(AnimationMode.None);
            GetModeRadio(selectedMode).IsChecked = false;
        } else {
            GetModeRadio(selectedMode).IsChecked = true;
        }
    }

    RadioButton GetModeRadio (AnimationMode mode) {
        switch (mode) {
            case AnimationMode.TransformCamera: 
                return abyl;                                
            case AnimationMode.TransformModel: 
                return abym;                                
            case AnimationMode.AdjustHeight: 
                return abyn;                                
            case AnimationMode.TransformLight: 
                return abyo;                                
            case AnimationMode.MouseDrag: 
                return abyp;                                
            default: 
                return abyl;                                
        }
    }

    void StartProcessing(object sender, RoutedEventArgs e) {
        if (mocapContext == null || mocapContext.IsProcessing) return;
        mocapContext.JumpMocapToStart();
    }
    void StopProcessing(object sender, RoutedEventArgs e) {
        if (mocapContext == null || mocapContext.IsProcessing) return;
        mocapContext.JumpMocapToEnd();
    }
    void PauseProcessing(object sender, RoutedEventArgs e) {
        if (mocapContext == null || mocapContext.IsProcessing) return;
        mocapContext.JumpMocapStepBackward();
    }
    void RunProcessing(object sender, RoutedEventArgs e) {
        if (mocapContext == null || mocapContext.IsProcessing) return;
        try {
            mocapContext.JumpMocapStepForward();
        } catch (Exception err) {
            DialogService.ShowError(this, ResourceStrings.GetString(563254513), err.UnwrapOne().Message);
        }
    }

    void FocusInputBox(object sender, ExecutedRoutedEventArgs e) {
        abyw.Focus();
    }
    void SelectAllInput(object sender, RoutedEventArgs e) {
        mocapContext.CommitInput();
        abyw.SelectAll();
    }
}
}
