/*
 * Turns clip commands on a timeline track into notifications for whoever owns the track. Six
 * commands (delete, duplicate, trim, split, reverse, rename) are reported through private delegate
 * fields that callers fill through the Add and Remove methods. Each of these click handlers
 * resolves the clicked clip with ClipResolver and invokes the delegate with the clip as sender and
 * null arguments, but only when a handler is attached. The remove and convert-description commands
 * change the clip directly instead. Add take and set-as-ROI are raised as direct routed events on
 * this control.
 */
namespace ClipEditor.Views
{
    
    
    /// <summary>
    /// Interaction logic for TimelineTrackControl.xaml
    /// </summary>
    public sealed partial class TimelineTrackControl : System.Windows.Controls.UserControl
    {
        
        /// <summary>
        /// Holds the combined handlers for delete; it is null when none are attached, and the click
        /// handler checks for that.
        /// </summary>
        private System.EventHandler clipDeleted;
        
        private System.EventHandler clipDuplicated;
        
        private System.EventHandler clipTrimmed;
        
        private System.EventHandler clipSplit;
        
        private System.EventHandler clipReversed;
        
        private System.EventHandler clipRenamed;
        
        /// <summary>
        /// Synchronized locks on this instance, so concurrent add and remove calls do not lose each
        /// other's updates. Combine returns a new delegate, and combining with a null field returns
        /// ev alone.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipDeletedHandler(System.EventHandler ev)
        {
            this.clipDeleted = ((System.EventHandler)(System.Delegate.Combine(this.clipDeleted, ev)));
        }
        
        /// <summary>
        /// Remove drops the last occurrence of ev; when the last handler goes, the field becomes
        /// null and clicks stop resolving the clip.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipDeletedHandler(System.EventHandler ev)
        {
            this.clipDeleted = ((System.EventHandler)(System.Delegate.Remove(this.clipDeleted, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipDuplicatedHandler(System.EventHandler ev)
        {
            this.clipDuplicated = ((System.EventHandler)(System.Delegate.Combine(this.clipDuplicated, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipDuplicatedHandler(System.EventHandler ev)
        {
            this.clipDuplicated = ((System.EventHandler)(System.Delegate.Remove(this.clipDuplicated, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipTrimmedHandler(System.EventHandler ev)
        {
            this.clipTrimmed = ((System.EventHandler)(System.Delegate.Combine(this.clipTrimmed, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipTrimmedHandler(System.EventHandler ev)
        {
            this.clipTrimmed = ((System.EventHandler)(System.Delegate.Remove(this.clipTrimmed, ev)));
        }
        
        /// <summary>
        /// Like the pairs above, the split, reverse and rename pairs below replace their field with
        /// a new combined delegate while holding the instance lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipSplitHandler(System.EventHandler ev)
        {
            this.clipSplit = ((System.EventHandler)(System.Delegate.Combine(this.clipSplit, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipSplitHandler(System.EventHandler ev)
        {
            this.clipSplit = ((System.EventHandler)(System.Delegate.Remove(this.clipSplit, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipReversedHandler(System.EventHandler ev)
        {
            this.clipReversed = ((System.EventHandler)(System.Delegate.Combine(this.clipReversed, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipReversedHandler(System.EventHandler ev)
        {
            this.clipReversed = ((System.EventHandler)(System.Delegate.Remove(this.clipReversed, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClipRenamedHandler(System.EventHandler ev)
        {
            this.clipRenamed = ((System.EventHandler)(System.Delegate.Combine(this.clipRenamed, ev)));
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClipRenamedHandler(System.EventHandler ev)
        {
            this.clipRenamed = ((System.EventHandler)(System.Delegate.Remove(this.clipRenamed, ev)));
        }
        
        /// <summary>
        /// Direct routing means only handlers attached to this control itself run, for example
        /// through an AddTake attribute in the containing XAML.
        /// </summary>
        private void OnAddTakeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.RoutedEventArgs args = new System.Windows.RoutedEventArgs(AddTakeEvent, this);
            this.RaiseEvent(args);
        }
        
        /// <summary>
        /// Removes the clip from its parent track without going through clipDeleted, so delete
        /// subscribers are not told of this removal.
        /// </summary>
        private void OnRemoveClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
            evveTix.CharacterAnimation.TimelineTrack track = clip.Parent;
            track.Remove(clip);
        }
        
        /// <summary>
        /// The clip is resolved only when a subscriber exists. Subscribers receive the clip as
        /// sender and a null EventArgs, so they must not dereference the arguments.
        /// </summary>
        private void OnDeleteClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipDeleted != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipDeleted(clip, null);
            }
        }
        
        /// <summary>
        /// Same notify-only pattern as delete; duplicating is left entirely to the subscriber.
        /// </summary>
        private void OnDuplicateClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipDuplicated != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipDuplicated(clip, null);
            }
        }
        
        private void OnTrimClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipTrimmed != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipTrimmed(clip, null);
            }
        }
        
        private void OnSplitClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipSplit != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipSplit(clip, null);
            }
        }
        
        private void OnReverseClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipReversed != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipReversed(clip, null);
            }
        }
        
        /// <summary>
        /// Renaming is likewise delegated; this control changes nothing on the clip itself.
        /// </summary>
        private void OnRenameClipClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.clipRenamed != null))
            {
                evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
                this.clipRenamed(clip, null);
            }
        }
        
        /// <summary>
        /// Rewrites the clip's description in place with the codec's output, with no notification
        /// through the delegate fields.
        /// </summary>
        private void OnConvertDescriptionClick(object sender, System.Windows.RoutedEventArgs e)
        {
            evveTix.CharacterAnimation.TimelineClip clip = ClipResolver.FindTimelineClip(e);
            clip.Description = DescriptionCodec.Convert(clip.Description);
        }
        
        /// <summary>
        /// When the click comes from a context-menu item, sender is replaced: the item's
        /// ContextMenu, then its PlacementTarget, then that element's parent, then the parent's
        /// parent. The event source therefore becomes the element two levels above the one the menu
        /// opened on.
        /// </summary>
        private void OnSetAsRoiClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((e.OriginalSource is System.Windows.Controls.MenuItem))
            {
                System.Windows.Controls.ContextMenu currentPopupMenu = ((System.Windows.Controls.ContextMenu)(System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(((System.Windows.Controls.MenuItem)(e.OriginalSource)))));
                sender = ((System.Windows.FrameworkElement)(((System.Windows.FrameworkElement)(currentPopupMenu.PlacementTarget)).Parent)).Parent;
            }
            // Raised on this control with the chosen element as source, so SetAsROI handlers can
            // tell which element was picked.
            System.Windows.RoutedEventArgs args = new System.Windows.RoutedEventArgs(SetAsRoiEvent, sender);
            this.RaiseEvent(args);
        }
        
        /// <summary>
        /// The SetAsROI event.
        /// </summary>
        public event System.Windows.RoutedEventHandler SetAsROI
        {
            add
            {
                this.AddHandler(SetAsRoiEvent, value);
            }
            remove
            {
                this.RemoveHandler(SetAsRoiEvent, value);
            }
        }
        
        /// <summary>
        /// Registered with direct routing under the public name SetAsROI, matching the event
        /// accessor above.
        /// </summary>
        public static readonly System.Windows.RoutedEvent SetAsRoiEvent = System.Windows.EventManager.RegisterRoutedEvent("SetAsROI", System.Windows.RoutingStrategy.Direct, typeof(System.Windows.RoutedEventHandler), typeof(TimelineTrackControl));
        
        /// <summary>
        /// The AddTake event.
        /// </summary>
        public event System.Windows.RoutedEventHandler AddTake
        {
            add
            {
                this.AddHandler(AddTakeEvent, value);
            }
            remove
            {
                this.RemoveHandler(AddTakeEvent, value);
            }
        }
        
        public static readonly System.Windows.RoutedEvent AddTakeEvent = System.Windows.EventManager.RegisterRoutedEvent("AddTake", System.Windows.RoutingStrategy.Direct, typeof(System.Windows.RoutedEventHandler), typeof(TimelineTrackControl));
    }
}
