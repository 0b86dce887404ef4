/*
 * Supplies two helpers nested in the animation editor window. HandPoseMenuBuilder turns the recent
 * hand pose store into standalone menu items. When one of those items is used, it finds the
 * timeline clip the item belongs to and passes the clip and the entry to the callback given at
 * construction. VideoConversionJob answers a conversion's questions through modal task dialogs: it
 * locates a missing video file, asks about a codec and shows a licence notice. It reports errors
 * on the window's UI thread and sets a wait handle in Signal, so a caller can block on
 * GetCompletionHandle until the conversion ends.
 */
namespace App.CharacterEditor
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using cytaRia;
  using evveTix.CharacterAnimation;
  using ixmeDex.MruList;

  internal sealed partial class AnimationEditorWindow
  {
    /// <summary>
    /// Builds menu items for recently used hand poses.
    /// </summary>
    private sealed class HandPoseMenuBuilder : CustomPoseSource
    {
      private readonly RecentItemsStore<HandPoseMruListEntry> recentPoses;
      private readonly Action<TimelineClip, HandPoseMruListEntry> onClipResolved;

      public HandPoseMenuBuilder(RecentItemsStore<HandPoseMruListEntry> recentPoses, Action<TimelineClip, HandPoseMruListEntry> onClipResolved)
      {
        this.recentPoses = recentPoses;
        this.onClipResolved = onClipResolved;
      }

      public IEnumerable<MenuItem> BuildMenuItems()
      {
        var menu = new ContextMenu();
        // Fills a temporary context menu with no practical limit on the number of entries, and
        // routes each item's activation to InvokeWithClip.
        recentPoses.FillMenu(menu.Items, new Action<MenuItem, HandPoseMruListEntry>(InvokeWithClip), int.MaxValue);
        MenuItem[] items = menu.Items.Cast<MenuItem>().ToArray();
        // Clearing the temporary menu detaches the items from it, so the caller can place them in
        // another menu.
        menu.Items.Clear();
        return items;
      }

      private void InvokeWithClip(MenuItem item, HandPoseMruListEntry entry)
      {
        // Looks for the clip in the item's DataContext, then its Tag, then the same two on the
        // parent element; if all four miss, the callback receives null.
        var clip = item.DataContext as TimelineClip ?? item.Tag as TimelineClip;
        if (clip == null)
        {
          var parent = item.Parent as FrameworkElement;
          if (parent != null)
            clip = parent.DataContext as TimelineClip ?? parent.Tag as TimelineClip;
        }
        onClipResolved(clip, entry);
      }
    }

    /// <summary>
    /// Reacts to the events of a running video conversion.
    /// </summary>
    private sealed class VideoConversionJob : CalibrationViewModel.IConversionListener
    {
      private readonly AnimationEditorWindow owner;
      private readonly string filePath;
      /// <summary>
      /// Starts unset. Signal sets it, and as a manual reset event it stays set, so every later
      /// waiter is released at once.
      /// </summary>
      private readonly ManualResetEvent completed = new ManualResetEvent(false);

      public VideoConversionJob(AnimationEditorWindow owner, string filePath)
      {
        this.owner = owner;
        this.filePath = filePath;
      }

      public WaitHandle GetCompletionHandle()
      {
        return completed;
      }

      public CalibrationViewModel.VideoFileResolution TryResolveVideoFile(RecordingInfo recording)
      {
        string videoPath;
        // Loops until the recording's path names an existing file. Each pass re-reads the path, so
        // a newly chosen location is checked before the method returns Resolved.
        while (!File.Exists(videoPath = recording.VideoFilePath))
        {
          var dialog = new DialogHelper.MenuBuilder();
          dialog.SetOwner(owner);
          dialog.SetTitle(StringLookup.Get(-271341029));
          dialog.SetInstruction(StringLookup.Get(-271340815));
          dialog.SetContent(string.Format(StringLookup.Get(-271340846), videoPath));
          dialog.SetIcon(DialogHelper.DialogIcon.Warning);
          dialog.GetButtons().Add(DialogHelper.MenuItemModel.CreateDefault(StringLookup.Get(-271338136), StringLookup.Get(-271338176)));
          dialog.GetButtons().Add(new DialogHelper.MenuItemModel(StringLookup.Get(-271338177), StringLookup.Get(-271338218)));
          dialog.GetButtons().Add(new DialogHelper.MenuItemModel(StringLookup.Get(-271397426), StringLookup.Get(-271396263)));

          // Candidate with the recording's file name in the project's directory. When that file
          // exists, a button for it is inserted first, which shifts the other buttons by one.
          string pathBesideProject = Path.GetDirectoryName(recording.ProjectPath) + Path.DirectorySeparatorChar + recording.VideoFileName;
          bool foundBesideProject = File.Exists(pathBesideProject);
          if (foundBesideProject)
            dialog.GetButtons().Insert(0, new DialogHelper.MenuItemModel(StringLookup.Get(-271338061), StringLookup.Get(-271338088) + pathBesideProject));

          // Button indices without the candidate: 0 browses, 1 skips and anything else cancels.
          // With the candidate: 0 takes it, 1 browses, 2 skips, and 3 or a closed dialog (null)
          // cancels.
          int browseIndex = foundBesideProject ? 1 : 0;
          int? choice = DialogHelper.ShowTaskDialog(dialog);
          if (foundBesideProject && choice == 0)
          {
            recording.VideoFilePath = pathBesideProject;
            continue;
          }

          if (choice == browseIndex)
          {
            using (var fileDialog = FileOpenDialog.Create(FileKinds.Video, StringLookup.Get(-271338389)))
            {
              fileDialog.SetFileName(recording.VideoFileName);
              // If the file dialog is dismissed, the path stays unchanged and the loop shows the
              // task dialog again.
              if (fileDialog.ShowDialog(owner) == true)
                recording.VideoFilePath = Path.GetFullPath(fileDialog.GetFileName());
            }
          }
          else
          {
            return choice == browseIndex + 1
                     ? CalibrationViewModel.VideoFileResolution.Skip
                     : CalibrationViewModel.VideoFileResolution.Cancel;
          }
        }
        return CalibrationViewModel.VideoFileResolution.Resolved;
      }

      public bool CheckCodecAvailable(string codecName)
      {
        var dialog = new DialogHelper.MenuBuilder();
        dialog.SetOwner(owner);
        dialog.SetTitle(StringLookup.Get(-271338407));
        dialog.SetInstruction(StringLookup.Get(-271338448));
        dialog.SetContent(string.Format(StringLookup.Get(-271338466), codecName));
        dialog.SetIcon(DialogHelper.DialogIcon.Information);
        dialog.GetButtons().Add(DialogHelper.MenuItemModel.CreateDefault(StringLookup.Get(-271337621), StringLookup.Get(-271337607)));
        dialog.GetButtons().Add(new DialogHelper.MenuItemModel(StringLookup.Get(-271397426), StringLookup.Get(-271396263)));
        int? choice = DialogHelper.ShowTaskDialog(dialog);
        // Only the first, default button counts as consent; the second button or closing the
        // dialog gives false.
        return choice == 0;
      }

      public bool ShowLicenseNotice(string message)
      {
        DialogHelper.ShowMessage(StringLookup.Get(-271341009), LicenseMessages.GetConversionNotice());
        return true;
      }

      public void Signal(bool success)
      {
        completed.Set();
      }

      public void ReportError(Exception error)
      {
        // BeginInvoke queues the error box on the window's dispatcher without waiting, so this
        // method can be called from a thread other than the UI thread.
        owner.Dispatcher.BeginInvoke(new Action(() =>
          DialogHelper.ShowError(owner,
                                 StringLookup.Get(-271341009),
                                 StringLookup.Get(-271341000) + filePath + StringLookup.Get(-271420244) + Environment.NewLine + ExceptionExtensions.UnwrapOne(error).Message)));
      }
    }
  }
}
