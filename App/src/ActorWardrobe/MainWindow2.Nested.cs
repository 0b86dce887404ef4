/*
 * Nested helper classes that connect motion-capture callbacks and menu commands to MainWindow2.
 * WaitHandleSource answers prompts from the mocap context with dialogs. It keeps asking until the
 * project's video file exists, asks the user to confirm, shows errors on the UI dispatcher and
 * sets a wait handle when work completes. The small context classes each hold the owning window
 * plus a name or path, so that a parameterless method can serve as a delegate. CustomPosesSource
 * turns a recent-pose list into menu items that work out their target clip when clicked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

namespace ActorWardrobe
{
    internal sealed partial class MainWindow2 : BaseWindow, System.Windows.Markup.IComponentConnector
	{
		private sealed partial class WaitHandleSource : evveTix.MotionCapture.MocapContext.CharacterReference
		{
			/// <summary>
			/// Repeats while no file exists at VideoFilePath, so every branch that changes the path
			/// is checked again by the loop condition. The result is Success once a file is found,
			/// Skipped or Cancelled otherwise.
			/// </summary>
			public evveTix.MotionCapture.MocapContext.cjs CreateCommand(MocapProject project)
			{
				int? result = null;
				int browseIndex = 0;
				string videoPath;
				while (!System.IO.File.Exists(videoPath = project.VideoFilePath))
				{
					MessageDialogs.ContextMenuBuilder obj = new MessageDialogs.ContextMenuBuilder();
					obj.epg(editor);
					obj.epi(StringLookup.cpr(-2113619667));
					obj.epm(StringLookup.cpr(-2113619709));
					obj.epk(string.Format(StringLookup.cpr(-2113619612), videoPath));
					obj.epo(MessageDialogs.DialogKind.Warning);
					obj.epv().Add(MessageDialogs.DialogOption.eov(StringLookup.cpr(-2113619782), StringLookup.cpr(-2113619822)));
					obj.epv().Add(new MessageDialogs.DialogOption(StringLookup.cpr(-2113619767), StringLookup.cpr(-2113619936)));
					obj.epv().Add(new MessageDialogs.DialogOption(StringLookup.cpr(-2113558884), StringLookup.cpr(-2113548177)));

					// Builds a candidate path from the project file's directory plus
					// VideoFileName, for when the video sits next to the project.
					string project_path_ = System.IO.Path.GetDirectoryName(project.ProjectPath);
					string project_path = project_path_ + System.IO.Path.DirectorySeparatorChar + project.VideoFileName;
					bool flag4 = System.IO.File.Exists(project_path);
					if (flag4)
					{
						obj.epv().Insert(0, new MessageDialogs.DialogOption(StringLookup.cpr(-2113619899), StringLookup.cpr(-2113618006) + project_path));
					}
					// Inserting the extra option at index 0 shifts the others by one. With no
					// sibling file, choice 0 browses, 1 skips and 2 cancels. With one, 0 uses it,
					// 1 browses and 2 skips.
					browseIndex = flag4 ? 1 : 0;
					result = MessageDialogs.ShowDialog(obj);

					// Only updates the path; the loop condition confirms the file before
					// returning.
					if (flag4 && result == 0)
					{
						project.VideoFilePath = project_path;
						continue;
					}

					// If the user closes the file dialog without choosing, the path stays
					// unchanged and the warning appears again.
					if (result == browseIndex)
					{
						FileOpenDialog obj_path = FileOpenDialog.mso(blt.wdj, StringLookup.cpr(-2113617987));
						try
						{
							obj_path.msq(project.VideoFileName);
							if (obj_path.msv(editor) == true)
							{
								project.VideoFilePath = System.IO.Path.GetFullPath(obj_path.msp());
							}
						}
						finally
						{
							if (obj_path != null)
							{
								((IDisposable)obj_path).Dispose();
							}
						}
					}
					else
					{
						// Any other result, including null from a closed dialog, falls through to
						// Cancelled.
						if (result == browseIndex + 1)
						{
							return evveTix.MotionCapture.MocapContext.cjs.Skipped;
						}
						return evveTix.MotionCapture.MocapContext.cjs.Cancelled;
					}
				}
				return evveTix.MotionCapture.MocapContext.cjs.Success;
			}

			/// <summary>
			/// Returns true only when the first option is chosen; a null result from a dismissed
			/// dialog gives false.
			/// </summary>
			public bool CanHandle(string a)
			{
				MessageDialogs.ContextMenuBuilder obj = new MessageDialogs.ContextMenuBuilder();
				obj.epg(editor);
				obj.epi(StringLookup.cpr(-2113617941));
				obj.epm(StringLookup.cpr(-2113617982));
				obj.epk(string.Format(StringLookup.cpr(-2113618136), a));
				obj.epo(MessageDialogs.DialogKind.Question);
				obj.epv().Add(MessageDialogs.DialogOption.eov(StringLookup.cpr(-2113618243), StringLookup.cpr(-2113618293)));
				obj.epv().Add(new MessageDialogs.DialogOption(StringLookup.cpr(-2113558884), StringLookup.cpr(-2113548177)));
				int? result = MessageDialogs.ShowDialog(obj);
				return result == 0;
			}

			/// <summary>
			/// Shows a message and then returns true in every case.
			/// </summary>
			public bool ConfirmOverwrite(string a)
			{
				MessageDialogs.eob(StringLookup.cpr(-2113619463), bls.wdg());
				return true;
			}

			/// <summary>
			/// Sets adwd whatever the argument is, releasing anything waiting on that handle.
			/// </summary>
			public void SetCompleted(bool a)
			{
				adwd.Set();
			}

			/// <summary>
			/// Copies the exception into an ErrorDisplay and queues it with BeginInvoke, so the
			/// dialog runs on the editor's dispatcher thread even when the caller is on another
			/// thread.
			/// </summary>
			public void ReportError(Exception a)
			{
				ErrorDisplay display = new ErrorDisplay();
				display.handler = this;
				display.error = a;
				editor.Dispatcher.BeginInvoke(new Action(display.ShowErrorMessage), System.Array.Empty<object>());
			}

			internal sealed class ErrorDisplay
			{
				public WaitHandleSource handler;

				public Exception error;

				internal void ShowErrorMessage()
				{
					MessageDialogs.eny(handler.editor, StringLookup.cpr(-2113619463), StringLookup.cpr(-2113619510) + handler.label + StringLookup.cpr(-2113572307) + System.Environment.NewLine + cytaRia.ExceptionExtensions.UnwrapOne(error).Message);
				}
			}
		}

		/// <summary>
		/// Handle matches a routed event handler signature and passes the stored value to the
		/// holder's action. The holder is read only at invocation, so a later change to
		/// holder.action changes what runs.
		/// </summary>
		private sealed class ActionBinding<T>
		{
			internal void Handle(object a, RoutedEventArgs b)
			{
				this.holder.action(value);
			}

			public T value;

			public ActionHolder<T> holder;
		}

		private sealed class CustomPosesSource : MenuProvider
		{
			public CustomPosesSource(MruCollection<ixmeDex.MruList.HandPoseMruListEntry> _0, Action<TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> _1)
			{
				recentPoses = _0;
				onSelect = _1;
			}

			/// <summary>
			/// Fills a temporary ContextMenu, copies the items out and then clears it, so the items
			/// no longer have that menu as their parent and can be placed in another menu.
			/// </summary>
			public IEnumerable<MenuItem> BuildRecentPoseMenu()
			{
				ContextMenu temp = new ContextMenu();
				recentPoses.swx(temp.Items, delegate(MenuItem menu_item, ixmeDex.MruList.HandPoseMruListEntry entry)
				{
					// Looks for the clip in this order: the item's DataContext, its Tag, then the
					// parent's DataContext or Tag. If none is found, onSelect receives null.
					TimelineClip clip = menu_item.DataContext as TimelineClip;
					if (clip == null)
					{
						clip = menu_item.Tag as TimelineClip;
					}
					if (clip == null)
					{
						FrameworkElement element = menu_item.Parent as FrameworkElement;
						if (null != element)
						{
							clip = (element.DataContext as TimelineClip) ?? (element.Tag as TimelineClip);
						}
					}
					onSelect(clip, entry);
				}, int.MaxValue);
				MenuItem[] result = Enumerable.ToArray(Enumerable.Cast<MenuItem>(temp.Items));
				temp.Items.Clear();
				return result;
			}

			private readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> recentPoses;

			private readonly Action<TimelineClip, ixmeDex.MruList.HandPoseMruListEntry> onSelect;
		}

		private sealed class ExportContext
		{
			/// <summary>
			/// Always schedules the resize restore; only on success queues LoadPath, caching the
			/// delegate in onDone so later calls reuse it.
			/// </summary>
			internal void OnResult(bool success)
			{
				owner.ScheduleResizeRestore();
				if (success)
				{
					owner.Dispatcher.BeginInvoke(onDone ?? (onDone = new Action(LoadPath)), Array.Empty<object>());
				}
			}

			internal void LoadPath()
			{
				owner.ShowOpenWithMenu(path);
			}

			public MainWindow2 owner;

			public string path;

			public Action onDone;
		}

		private sealed class NameMatchContext
		{
			internal bool EndsWithIgnoreCase(string a)
			{
				// Compares case-insensitively with the invariant culture, so "walk.BVH" matches
				// ".bvh".
				return source_ext.EndsWith(a, StringComparison.InvariantCultureIgnoreCase);
			}

			public string source_ext;
		}

		private sealed class ApplyAction
		{
			internal void Apply()
			{
				MocapContext activeMocapContext = this.owner.mocapContext;
				activeMocapContext.SendPathMessage(this.name);
			}

			public MainWindow2 owner;

			public string name;
		}

		/// <summary>
		/// Each method passes itemName to a different owner call, so one instance can back several
		/// menu commands.
		/// </summary>
		private sealed class OpenActionContext
		{
			internal void Open()
			{
				owner.ScheduleLoad(itemName);
			}

			internal void Remove()
			{
				owner.LoadProjectFile2(itemName);
			}

			internal void Rename()
			{
				owner.TimelinePanel.LoadMotionWithProfile(itemName, null);
			}

			internal void Select()
			{
				owner.ExportToFirstPanel(itemName);
			}

			internal void Deselect()
			{
				owner.ImportToSourcePanel(itemName);
			}

			internal void Toggle()
			{
				owner.ExportToSecondPanel(itemName);
			}

			internal void Lock()
			{
				owner.TimelinePanel.LoadMotionFile(itemName);
			}

			internal void Unlock()
			{
				owner.LoadProjectFile(itemName);
			}

			internal void Preview()
			{
				owner.LoadPoseFile(itemName);
			}

			public MainWindow2 owner;

			public string itemName;
		}

		private sealed class ActionHolder<T>
		{
			public Action<T> action;
		}
	}
}
