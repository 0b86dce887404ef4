/*
 * Adds a Title dependency property and the context-menu behaviour for a timeline clip control.
 * When the clip's context menu opens, items from an optional IClipMenuSource are inserted after a
 * marked separator, which is shown. The inserted array is stored in the menu's Tag so the closed
 * handler can remove exactly those items and collapse the separator again. Click handlers read the
 * TimelineClip from the sender's DataContext and then raise ClipClicked or NamedClipClicked, or
 * remove the clip from its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;

namespace App.Views
{
	public sealed partial class TimelineClipControl : UserControl
	{
		#region [  Dependency properties  ]

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title",
			typeof( string ),
			typeof( TimelineClipControl ) );

		public string Title
		{
			get { return (string)GetValue( TitleProperty ); }
			set { SetValue( TitleProperty, value ); }
		}

		#endregion

		#region [  Context Menu  ]

		/// <summary>
		/// Optional; while it is null the context menu opens with only its fixed items.
		/// </summary>
		private IClipMenuSource menuSource;

		public IClipMenuSource GetMenuSource()
		{
			return this.menuSource;
		}

		public void SetMenuSource( IClipMenuSource source )
		{
			this.menuSource = source;
		}

		private void HandleMapAnimAnimMenuItemClick( object sender, RoutedEventArgs e )
		{
			TimelineClip clip = (TimelineClip)( (MenuItem)sender ).DataContext;
			DelegateHelper.RaiseEvent( this, ClipClicked, new ClipEventArgs( clip ) );

		}

		private void HandleClipMapAnimMenuItemClick( object sender, MouseButtonEventArgs e )
		{
			TimelineClip clip = (TimelineClip)( (TimelineClipEditor)sender ).DataContext;
			DelegateHelper.RaiseEvent( this, ClipClicked, new ClipEventArgs( clip ) );

			// Marking the event handled stops the mouse event from bubbling further once the clip
			// event is raised.
			e.Handled = true;
		}

		private void HandleOpenMenuItemClick( object sender, RoutedEventArgs e )
		{
			TimelineClip clip = (TimelineClip)( (MenuItem)sender ).DataContext;

			// The menu item's Tag supplies the target name; NamedClipEventArgs throws if it is
			// null or empty.
			string target = (string)( (MenuItem)sender ).Tag;

			DelegateHelper.RaiseEvent( this, NamedClipClicked, new NamedClipEventArgs( clip, target ) );
		}

		private void HandleRemoveMenuItemClick( object sender, RoutedEventArgs e )
		{
			TimelineClip clip = (TimelineClip)( (MenuItem)sender ).DataContext;
			clip.Parent.Remove( clip );
		}

		private void HandleClipContextMenuOpened( object sender, RoutedEventArgs e )
		{
			MenuItem[] menuItems;
			
			var menuSource = this.GetMenuSource();
			// Items are copied into an array once so the same instances can be removed on close; a
			// null or empty result leaves the menu unchanged and the separator hidden.
			if( menuSource != null && (menuItems = menuSource.GetMenuItems()?.ToArray()) != null && menuItems.Length > 0 )
			{
				ContextMenu ctx = (ContextMenu)sender;
				Separator separator = GetAddAnimNewMenuItemsSeparator( ctx );
				separator.Visibility = Visibility.Visible;

				// Insertion starts just below the separator; with the separator at index 3, three
				// items land at 4, 5 and 6.
				int index = ctx.Items.IndexOf( separator ) + 1;
				foreach( MenuItem item in menuItems )
				{
					ctx.Items.Insert( index++, item );
				}
				ctx.Tag = menuItems;
			}
		}

		private void HandleClipContextMenuClosed( object sender, RoutedEventArgs e )
		{
			ContextMenu ctx = (ContextMenu)sender;
			GetAddAnimNewMenuItemsSeparator( ctx ).Visibility = Visibility.Collapsed;

			// Tag is null when the opened handler added nothing, so nothing is removed.
			var menuItems = ctx.Tag as IEnumerable<MenuItem>;
			if( menuItems != null )
			{
				foreach( var item in menuItems )
				{
					ctx.Items.Remove(item);
				}
				ctx.Tag = null;
			}
		}

		public static readonly object SeparatorMarker = new object();
		/// <summary>
		/// First throws when the menu holds no Separator tagged with SeparatorMarker, so every menu
		/// using these handlers must contain one.
		/// </summary>
		private static Separator GetAddAnimNewMenuItemsSeparator( ContextMenu ctx ) => ctx.Items.OfType<Separator>().First( _ => _.Tag == SeparatorMarker );

		#endregion

		#region [  ClipClicked ] 

		public event EventHandler<ClipEventArgs> ClipClicked;

		public class ClipEventArgs : EventArgs
		{
			public ClipEventArgs( TimelineClip _clip )
			{
				// Rejecting a null clip lets handlers rely on GetClip returning a clip.
				if( _clip == null )
					throw new ArgumentNullException();
				this.Clip = _clip;
			}

			private readonly TimelineClip Clip;
			public TimelineClip GetClip()
			{
				return this.Clip;
			}
		}
		#endregion

		#region [  NamedClipClicked ]

		public event EventHandler<NamedClipEventArgs> NamedClipClicked;

		public sealed class NamedClipEventArgs : ClipEventArgs
		{
			public NamedClipEventArgs( TimelineClip _clip, string _target ) : base( _clip )
			{
				if( string.IsNullOrEmpty( _target ) )
					throw new ArgumentNullException();

				this.Name = _target;
			}

			private readonly string Name;
			public string GetName()
			{
				return this.Name;
			}
		}

		#endregion
	}
}
