/*
 * Handles clicks and context menus for timeline clips, where each clip view and menu item carries
 * a TimelineClip as its DataContext. Selecting a clip raises ClipSelected, a sync item raises
 * ClipTagged with the item's Tag string, and remove deletes the clip from its parent. When a
 * context menu opens, extra items from the HandPoseSource set with SetTimeline are inserted after
 * a marked separator and remembered in the menu's Tag. Closing the menu removes them again, so
 * each opening starts from the menu's own items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Ui
{
	public sealed partial class ClipMenuControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		/// <summary>
		/// Registered without metadata, so Title is null until set.
		/// </summary>
		public static readonly System.Windows.DependencyProperty TitleProperty = System.Windows.DependencyProperty.Register(
			"Title",
			typeof(string),
			typeof(ClipMenuControl));

		/// <summary>
		/// Backing delegates for the explicit event accessors below; DelegateHelper.RaiseEvent is
		/// handed these fields directly.
		/// </summary>
		private EventHandler<ClipMenuControl.ClipEventArgs> _clipSelected;

		private EventHandler<ClipMenuControl.ClipTaggedEventArgs> _clipTagged;

		/// <summary>
		/// Source of extra context-menu items; while it is null, menus open with only their own
		/// items.
		/// </summary>
		private HandPoseSource _timeline;

		/// <summary>
		/// The context menu must hold a Separator whose Tag is this exact object, because First
		/// matches by reference and throws if none is found.
		/// </summary>
		public static readonly object SeparatorTag = new object();

		/// <summary>
		/// Gets or sets title
		/// </summary>
		public string Title { get { return (string)GetValue(ClipMenuControl.TitleProperty); } set { SetValue(ClipMenuControl.TitleProperty, value); } }

		public HandPoseSource GetTimeline()
		{
			return this._timeline;
		}

		public void SetTimeline(HandPoseSource view)
		{
			this._timeline = view;
		}

		public event EventHandler<ClipEventArgs> ClipSelected
		{
			add
			{
				this._clipSelected += value;
			}

			remove
			{
				this._clipSelected -= value;
			}
		}

		public event EventHandler<ClipTaggedEventArgs> ClipTagged
		{
			add
			{
				this._clipTagged += value;
			}

			remove
			{
				this._clipTagged -= value;
			}
		}

		private void MakeMainByIndicesMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			// The sender must be a MenuItem whose DataContext is a TimelineClip, or the cast
			// throws.
			evveTix.CharacterAnimation.TimelineClip timelineClip = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)sender).DataContext;
			ClipMenuControl.ClipEventArgs args = new ClipMenuControl.ClipEventArgs(timelineClip);
			cytaRia.DelegateHelper.RaiseEvent(this, _clipSelected, args);
		}

		private void RemoveMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			evveTix.CharacterAnimation.TimelineClip timelineClip = (evveTix.CharacterAnimation.TimelineClip)((MenuItem)sender).DataContext;
			// The clip is removed through its parent collection; no event of this control is
			// raised.
			timelineClip.Parent.Remove(timelineClip);
		}

		private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			evveTix.CharacterAnimation.TimelineClip timelineClip = (evveTix.CharacterAnimation.TimelineClip)((TimelineClipView)sender).DataContext;
			ClipMenuControl.ClipEventArgs args = new ClipMenuControl.ClipEventArgs(timelineClip);
			cytaRia.DelegateHelper.RaiseEvent(this, _clipSelected, args);

			// Marking the press handled stops it from bubbling to containers after the clip is
			// selected.
			e.Handled = true;
		}

		// Sync menu item handlers
		private void SyncMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.MenuItem menuItem = (System.Windows.Controls.MenuItem)sender;
			evveTix.CharacterAnimation.TimelineClip timelineClip = (evveTix.CharacterAnimation.TimelineClip)menuItem.DataContext;
			// The item's Tag must be a non-empty string, since ClipTaggedEventArgs throws on null
			// or empty.
			string optionKey = (string)menuItem.Tag;

			ClipMenuControl.ClipTaggedEventArgs args = new ClipMenuControl.ClipTaggedEventArgs(timelineClip, optionKey);
			cytaRia.DelegateHelper.RaiseEvent(this, _clipTagged, args);
		}

		// Context menu event handler
		private void FrameworkElementContextMenu_OnOpened(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.ContextMenu menu = (System.Windows.Controls.ContextMenu)sender;

			HandPoseSource timeline = GetTimeline();
			if (timeline != null)
			{
				var iMenuItems = timeline.GetMenuItems();
				if (iMenuItems != null)
				{
					// The snapshot is kept so the very items inserted now are the ones removed on
					// close.
					System.Windows.Controls.MenuItem[] menuItems = iMenuItems.ToArray();
					if (menuItems.Length > 0)
					{
						System.Windows.Controls.Separator separator = First(menu);
						separator.Visibility = Visibility.Visible;

						// Items go right after the separator in their source order; for example, a
						// separator at index 3 puts three items at indices 4, 5 and 6.
						int index = menu.Items.IndexOf(separator) + 1;
						foreach (var menuItem in menuItems)
							menu.Items.Insert(index++, menuItem);

						menu.Tag = menuItems;
					}
				}
			}
		}

		private static System.Windows.Controls.Separator First(System.Windows.Controls.ContextMenu contextMenu)
		{
			return contextMenu.Items.OfType<System.Windows.Controls.Separator>().First(a => a.Tag == SeparatorTag);
		}

		// Context menu closed
		private void FrameworkElementContextMenu_OnClosed(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.ContextMenu menu = (System.Windows.Controls.ContextMenu)sender;

			System.Windows.Controls.Separator separator = First(menu);
			// The separator is hidden on every close; the `as` cast yields null when nothing was
			// inserted, so removal is skipped.
			separator.Visibility = Visibility.Collapsed;

			IEnumerable<System.Windows.Controls.MenuItem> menuItems = menu.Tag as IEnumerable<System.Windows.Controls.MenuItem>;
			if (menuItems != null)
			{
				foreach (var menuItem in menuItems)
					menu.Items.Remove(menuItem);

				menu.Tag = null;
			}
		}

		#region EventArgs classes

		public class ClipEventArgs : EventArgs
		{
			public ClipEventArgs(evveTix.CharacterAnimation.TimelineClip clip)
			{
				if (clip == null) throw new ArgumentNullException("clip");

				this._clip = clip;
			}

			private readonly evveTix.CharacterAnimation.TimelineClip _clip;

			public evveTix.CharacterAnimation.TimelineClip GetClip()
			{
				return this._clip;
			}
		}

		public sealed class ClipTaggedEventArgs : ClipMenuControl.ClipEventArgs
		{
			public ClipTaggedEventArgs(evveTix.CharacterAnimation.TimelineClip clip, string syncOptionKey)
				: base(clip)
			{
				// An empty key is rejected too, with the same ArgumentNullException.
				if (string.IsNullOrEmpty(syncOptionKey)) throw new ArgumentNullException("syncOptionKey");

				this._tag = syncOptionKey;
			}

			private readonly string _tag;

			public string GetTag()
			{
				return this._tag;
			}
		}
		#endregion EventArgs classes
	}
}
