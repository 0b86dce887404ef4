/*
 * Nested helper types of the editor window that turn menu clicks, file actions, import callbacks
 * and key presses into editor calls. A hand-pose menu source builds menu items whose click finds a
 * timeline clip and applies a pose to it. Small context classes each hold a path or value and
 * forward it to one call. A video import job answers session callbacks with task dialogs and
 * signals a wait handle on completion. The key handler installs a window-level preview hook that
 * looks up an action first by the exact modifier state, then by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.CharacterAnimation;

namespace App.Views
{
	internal sealed partial class MainWindow2 : ExportWindow
	{
		private sealed partial class HandPoseDispatcher : IClipMenuSource
		{
			/// <summary>
			/// Builds the items inside a temporary ContextMenu so AddMenuItems has an
			/// ItemCollection to fill, then copies them out and detaches them so another menu can
			/// host them.
			/// </summary>
			public IEnumerable<MenuItem> GetMenuItems()
			{
				var menu = new ContextMenu();
				handPoses.AddMenuItems(menu.Items, new Action<MenuItem, ixmeDex.MruList.HandPoseMruListEntry>((item, entry) =>
				{
					// The clip is resolved at click time, not when the menu is built: the item's
					// DataContext, then its Tag, then the same two on its parent; if none is a
					// TimelineClip, applyPose receives null.
					TimelineClip clip = item.DataContext as TimelineClip ?? item.Tag as TimelineClip;
					if (clip == null)
					{
						var parent = item.Parent as FrameworkElement;
						if (parent != null)
						{
							clip = parent.DataContext as TimelineClip ?? parent.Tag as TimelineClip;
						}
					}
					applyPose(clip, entry);
				}), int.MaxValue);
				MenuItem[] items = menu.Items.Cast<MenuItem>().ToArray();
				// ToArray copies the items before Clear; clearing removes their logical parent,
				// because WPF will not add an element that already has one to another
				// ItemsControl.
				menu.Items.Clear();
				return items;
			}
		}

		/// <summary>
		/// Bundles the editor and one path so each method can be passed as a parameterless
		/// callback; every method hands FilePath unchanged to a single editor or skeletonTabHost
		/// call.
		/// </summary>
		private sealed class FileOpenContext
		{
			public MainWindow2 Editor;
			public string FilePath;

			internal void ImportFile()
			{
				Editor.ConfirmAndRun(FilePath);
			}

			internal void ReloadFile()
			{
				Editor.OpenProjectFile(FilePath);
			}

			internal void QueueFileForExport()
			{
				Editor.skeletonTabHost.LoadMotion(FilePath, null);
			}

			internal void ExportFile()
			{
				Editor.OpenInMotionPanel(FilePath);
			}

			internal void RemoveFile()
			{
				Editor.OpenInImportPanel(FilePath);
			}

			internal void RenameFile()
			{
				Editor.OpenInExportPanel(FilePath);
			}

			internal void SelectFile()
			{
				Editor.skeletonTabHost.LoadMotionFile(FilePath);
			}

			internal void PreviewFile()
			{
				Editor.OpenProjectPath(FilePath);
			}

			internal void ArchiveFile()
			{
				Editor.OpenPoseFile(FilePath);
			}
		}

		/// <summary>
		/// Holds a file name for use as a predicate; the match ignores case under the invariant
		/// culture, so "Take.BVH" matches ".bvh", and a null FileName throws.
		/// </summary>
		private sealed class ExtensionMatchContext
		{
			public string FileName;

			internal bool EndsWithIgnoreCase(string extension)
			{
				return FileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		private sealed class ProjectPathHandler
		{
			public MainWindow2 Editor;
			public string ProjectPath;

			internal void RemoveProject()
			{
				Editor.session.NotifyNamedChange(ProjectPath);
			}
		}

		/// <summary>
		/// Session callbacks for importing one file; OnCompleted releases any caller blocked on
		/// GetWaitHandle, while OnFailed only reports the error and leaves the handle unset.
		/// </summary>
		private sealed class VideoImportJob : MotionCaptureSession.ISessionCallbacks
		{
			private readonly MainWindow2 owner;
			private readonly string filePath;
			/// <summary>
			/// A manual-reset event stays signalled once set, so a wait started after completion
			/// returns at once.
			/// </summary>
			private readonly ManualResetEvent completed = new ManualResetEvent(false);

			public VideoImportJob(MainWindow2 owner, string filePath)
			{
				this.owner = owner;
				this.filePath = filePath;
			}

			public WaitHandle GetWaitHandle()
			{
				return completed;
			}

			/// <summary>
			/// Repeats until project.VideoFilePath names an existing file, prompting each time it
			/// does not; if the path already exists, Success is returned without any dialog.
			/// </summary>
			public MotionCaptureSession.ImportResult Evaluate(MotionProject project)
			{
				string videoPath;
				while (!File.Exists(videoPath = project.VideoFilePath))
				{
					var dialog = new global::MessageDialog.DialogOptions();
					dialog.SetOwner(owner);
					dialog.SetTitle(ResourceStrings4.GetString(-194592019));
					dialog.SetMainInstruction(ResourceStrings4.GetString(-194592013));
					dialog.SetContent(string.Format(ResourceStrings4.GetString(-194585322), videoPath));
					dialog.SetMainIcon(global::MessageDialog.MessageIcon.Warning);
					dialog.GetButtons().Add(global::MessageDialog.DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194585220), ResourceStrings4.GetString(-194585212)));
					dialog.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194585143), ResourceStrings4.GetString(-194585134)));
					dialog.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194520981), ResourceStrings4.GetString(-194516717)));

					// Offers the video's file name beside the project file as a candidate, shown
					// as an extra first button only when that file exists.
					string candidatePath = Path.GetDirectoryName(project.ProjectPath) + Path.DirectorySeparatorChar.ToString() + project.VideoFileName;
					bool candidateExists = File.Exists(candidatePath);
					if (candidateExists)
					{
						dialog.GetButtons().Insert(0, new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194585547), ResourceStrings4.GetString(-194585492) + candidatePath));
					}
					// The inserted button shifts the others by one: with a candidate, 0 uses it, 1
					// browses, 2 skips; without, 0 browses, 1 skips. Any other result, including
					// null, cancels.
					int buttonOffset = candidateExists ? 1 : 0;

					int? result = global::MessageDialog.ShowTaskDialog(dialog);
					if (candidateExists && result == 0)
					{
						project.VideoFilePath = candidatePath;
						// Loops back so the existence check at the loop head confirms the new
						// path.
						continue;
					}

					if (result == buttonOffset)
					{
						// If the user cancels the file dialog, the path is unchanged and the next
						// pass shows the same prompt again.
						using (var fileDialog = FileOpenDialogWrapper.Create(ProjectFileTypes.DefaultFileType, ResourceStrings4.GetString(-194585475)))
						{
							fileDialog.SetInitialDirectory(project.VideoFileName);
							if (fileDialog.ShowDialog(owner).GetValueOrDefault())
							{
								project.VideoFilePath = Path.GetFullPath(fileDialog.GetFileName());
							}
						}
					}
					else
					{
						if (result == buttonOffset + 1)
						{
							return MotionCaptureSession.ImportResult.Skipped;
						}
						return MotionCaptureSession.ImportResult.Cancelled;
					}
				}
				return MotionCaptureSession.ImportResult.Success;
			}

			/// <summary>
			/// True only when the first button is chosen; the other button or a null result gives
			/// false.
			/// </summary>
			public bool CanProceed(string name)
			{
				var dialog = new global::MessageDialog.DialogOptions();
				dialog.SetOwner(owner);
				dialog.SetTitle(ResourceStrings4.GetString(-194585429));
				dialog.SetMainInstruction(ResourceStrings4.GetString(-194585420));
				dialog.SetContent(string.Format(ResourceStrings4.GetString(-194585366), name));
				dialog.SetMainIcon(global::MessageDialog.MessageIcon.Information);
				dialog.GetButtons().Add(global::MessageDialog.DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194584707), ResourceStrings4.GetString(-194584693)));
				dialog.GetButtons().Add(new global::MessageDialog.DialogButton(ResourceStrings4.GetString(-194520981), ResourceStrings4.GetString(-194516717)));
				int? result = global::MessageDialog.ShowTaskDialog(dialog);
				return result == 0;
			}

			/// <summary>
			/// Shows a warning and then returns true whatever the user does, so the caller always
			/// goes on.
			/// </summary>
			public bool Confirm(string name)
			{
				global::MessageDialog.ShowWarning(ResourceStrings4.GetString(-194592071), LocalizedStrings2.LocalizedText3());
				return true;
			}

			public void OnCompleted(bool success)
			{
				completed.Set();
			}

			/// <summary>
			/// BeginInvoke queues the error dialog on the window's dispatcher thread and returns at
			/// once; the completion event is not set on this path.
			/// </summary>
			public void OnFailed(Exception exception)
			{
				var presenter = new FailureDialogPresenter();
				presenter.Job = this;
				presenter.Exception = exception;
				owner.Dispatcher.BeginInvoke(new Action(presenter.ShowErrorMessage), Array.Empty<object>());
			}

			/// <summary>
			/// Carries the job and exception into the queued callback; the message names the file
			/// and shows the exception after UnwrapOne removes one wrapping level.
			/// </summary>
			internal sealed class FailureDialogPresenter
			{
				public VideoImportJob Job;
				public Exception Exception;

				internal void ShowErrorMessage()
				{
					global::MessageDialog.ShowError(Job.owner, ResourceStrings4.GetString(-194592071), ResourceStrings4.GetString(-194592052) + Job.filePath + ResourceStrings4.GetString(-194546833) + Environment.NewLine + cytaRia.ExceptionExtensions.UnwrapOne(Exception).Message);
				}
			}
		}

		private sealed class ValueMatcher<T>
		{
			public T Value;

			internal bool Matches(T candidate)
			{
				// Equals is called on the candidate, so a null candidate of a reference type
				// throws, while a null Value simply fails to match.
				return candidate.Equals(Value);
			}
		}

		private sealed partial class KeyHandlers
		{
			private readonly MainWindow2 editor;
			/// <summary>
			/// Keyed first by Keyboard.Modifiers as a whole, so a binding fires only for that exact
			/// combination: Ctrl+Shift+Space matches nothing, and Shift+M is not M.
			/// </summary>
			private readonly Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> shortcutMap;

			public KeyHandlers(MainWindow2 editor)
			{
				if (editor == null)
				{
					throw new ArgumentNullException(ResourceStrings4.GetString(-194592082));
				}
				this.editor = editor;
				shortcutMap = BuildModifierMap();
				// A preview (tunnelling) handler on the window sees keys before the focused
				// control. It steps aside when there is no session or when an enabled TextBox or
				// editable ComboBox has focus, so typing is not taken over. Only actions that set
				// e.Handled stop further routing.
				Keyboard.AddPreviewKeyDownHandler(editor, (sender, e) =>
				{
					if (this.editor.session == null)
					{
						return;
					}
					if (Keyboard.FocusedElement is TextBox textBox && textBox.IsEnabled)
					{
						return;
					}
					if (Keyboard.FocusedElement is ComboBox comboBox && comboBox.IsEnabled && comboBox.IsEditable)
					{
						return;
					}
					Dictionary<Key, Action<KeyEventArgs>> bindings;
					Action<KeyEventArgs> action;
					if (shortcutMap.TryGetValue(Keyboard.Modifiers, out bindings) && bindings.TryGetValue(e.Key, out action))
					{
						action(e);
					}
				});
			}

			private Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> BuildModifierMap()
			{
				// Dictionary.Add throws on a duplicate key, so binding the same key twice in one
				// table fails when KeyHandlers is constructed.
				var map = new Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>>();
				map.Add(ModifierKeys.None, BuildPlainKeyBindings());
				map.Add(ModifierKeys.Shift, BuildShiftKeyBindings());
				map.Add(ModifierKeys.Control, BuildControlKeyBindings());
				return map;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildPlainKeyBindings()
			{
				var bindings = new Dictionary<Key, Action<KeyEventArgs>>();
				bindings.Add(Key.Space, ReleaseOption);
				bindings.Add(Key.OemPeriod, InvokeThirdCommand);
				bindings.Add(Key.OemQuestion, InvokeSecondCommand);
				bindings.Add(Key.OemComma, InvokeFirstCommand);
				bindings.Add(Key.M, e =>
				{
					// Rewinds by calling the editor's click handler directly with a fresh
					// RoutedEventArgs; the sender is this KeyHandlers, not a button.
					editor.OnRewindClicked(this, new RoutedEventArgs());
					e.Handled = true;
				});
				bindings.Add(Key.S, ResetSelection);
				bindings.Add(Key.Q, CheckThirdOption);
				bindings.Add(Key.W, CheckSecondOption);
				bindings.Add(Key.E, CheckFirstOption);
				bindings.Add(Key.I, SetClipBeginFrame);
				bindings.Add(Key.O, SetClipEndFrame);
				bindings.Add(Key.Oem4, e =>
				{
					// Bone navigation is ignored when the scene is not editable; the key is then
					// left unhandled and goes on to other handlers.
					if (!editor.session.ProjectDescriptor.IsAutoRefreshEnabled())
					{
						return;
					}
					editor.session.Scene.SelectParentBone();
					e.Handled = true;
				});
				bindings.Add(Key.Oem6, e =>
				{
					// Same editability gate as the Oem4 binding; while it is closed, the key stays
					// unhandled.
					if (!editor.session.ProjectDescriptor.IsAutoRefreshEnabled())
					{
						return;
					}
					editor.session.Scene.SelectNextBone();
					e.Handled = true;
				});
				bindings.Add(Key.D1, SelectRadioOne);
				bindings.Add(Key.D2, SelectRadioTwo);
				// Digits 3, 5 and 9 go through SelectRadioByIndex with their number; the other
				// digits have their own methods.
				bindings.Add(Key.D3, e => SelectRadioByIndex(e, 3));
				bindings.Add(Key.D4, SelectRadioFour);
				bindings.Add(Key.D5, e => SelectRadioByIndex(e, 5));
				bindings.Add(Key.D6, SelectRadioSix);
				bindings.Add(Key.D7, SelectRadioSeven);
				bindings.Add(Key.D8, SelectRadioEight);
				bindings.Add(Key.D9, e => SelectRadioByIndex(e, 9));
				return bindings;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildShiftKeyBindings()
			{
				var bindings = new Dictionary<Key, Action<KeyEventArgs>>();
				// With Shift, the same bracket keys step between siblings instead of parent and
				// next bone.
				bindings.Add(Key.Oem4, RunSceneFmmAction);
				bindings.Add(Key.Oem6, RunSceneFmlAction);
				return bindings;
			}

			private Dictionary<Key, Action<KeyEventArgs>> BuildControlKeyBindings()
			{
				var bindings = new Dictionary<Key, Action<KeyEventArgs>>();
				bindings.Add(Key.Space, PressOption);
				return bindings;
			}

			private void RunSceneFmlAction(KeyEventArgs e)
			{
				// While the scene is not editable, the key is not consumed and keeps routing.
				if (!editor.session.ProjectDescriptor.IsAutoRefreshEnabled())
				{
					return;
				}
				editor.session.Scene.SelectNextSibling();
				e.Handled = true;
			}

			private void RunSceneFmmAction(KeyEventArgs e)
			{
				if (!editor.session.ProjectDescriptor.IsAutoRefreshEnabled())
				{
					return;
				}
				editor.session.Scene.SelectPreviousSibling();
				e.Handled = true;
			}

			private void SetClipEndFrame(KeyEventArgs e)
			{
				// Moves the region-of-interest end to the current frame; there is no editability
				// check, and the key is always marked handled.
				TimelineClip region = editor.session.Project.RegionOfInterest;
				region.SetEndFrame(editor.session.CurrentFrame);
				e.Handled = true;
			}

			private void SetClipBeginFrame(KeyEventArgs e)
			{
				// Same as the end-frame action, but sets the region's begin frame.
				TimelineClip region = editor.session.Project.RegionOfInterest;
				region.SetBeginFrame(editor.session.CurrentFrame);
				e.Handled = true;
			}
		}
	}
}
