/*
 * Helpers for the animation editor window: a busy check, error dialogs, wrappers that fix the snap
 * flag for hand-pose application, setters for display options on the document and its scene, and
 * nested helper types. MenuItemState binds a stored argument to a callback for routed events.
 * ShortcutHandlers builds a modifier-then-key lookup of actions and hooks preview key-down on the
 * owner window when constructed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix.PowerManagement;

#pragma warning disable 1591

namespace App.CharacterEditor
{
    internal sealed partial class AnimationEditorWindow
    {
        /// <summary>
        /// No denial when no document is loaded or it is idle; SystemIsBusy only while it is
        /// playing or processing.
        /// </summary>
        private Denies GetDenies()
        {
            return document == null ? default(Denies) : document.IsPlayingOrProcessing ? Denies.SystemIsBusy : default(Denies);
        }

        private void AllowResize()
        {
            ResizeMode = ResizeMode.CanResize;
        }

        private void ShowErrorMessage(Exception exception)
        {
            // UnwrapOne is applied first, so the dialog shows the message of the unwrapped
            // exception rather than the outer one's.
            DialogHelper.ShowError(this, StringTable.Get(-271432831), exception.UnwrapOne().Message);
        }

        private void ShowExceptionMessage(Exception exception)
        {
            DialogHelper.ShowError(this, StringTable.Get(-271432831), exception.UnwrapOne().Message);
        }

        private void ApplyHandPoseWithSnap(TimelineClip clip, ixmeDex.MruList.HandPoseMruListEntry entry)
        {
            ApplyHandPose(clip, entry, true);
        }

        private void ApplyHandPoseWithoutSnap(TimelineClip clip, ixmeDex.MruList.HandPoseMruListEntry entry)
        {
            ApplyHandPose(clip, entry, false);
        }

        /// <summary>
        /// Requires a loaded document; unlike GetDenies there is no null check here.
        /// </summary>
        private void SetShowSkeletonData(CharacterRig.SkeletonDataFlag flag)
        {
            document.ShowSkeletonData = flag;
        }

        private void SetShowResiduals(CharacterRig.ResidualDisplayMode mode)
        {
            document.Scene.ShowResiduals = mode;
        }

        private sealed class SuffixMatcher
        {
            public string Text;

            internal bool EndsWithSuffix(string suffix)
            {
                // Invariant culture, ignoring case, so "Walk.FBX" matches ".fbx"; Text must be set
                // before calling.
                return Text.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private sealed class MenuItemState<T>
        {
            public T Argument;
            public ActionHolder<T> Holder;

            internal void OnRoutedEvent(object sender, RoutedEventArgs e)
            {
                // Sender and event args are ignored; the callback always receives the Argument
                // captured when this state was created.
                Holder.Callback(Argument);
            }
        }

        private sealed partial class ShortcutHandlers
        {
            private readonly AnimationEditorWindow Owner;
            /// <summary>
            /// Outer key is the exact modifier combination, so Ctrl+S and plain S are looked up as
            /// separate entries.
            /// </summary>
            private readonly Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> KeyBindings;
            public ShortcutHandlers(AnimationEditorWindow owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(StringTable.Get(-271340966));
                Owner = owner;
                // Bindings are built before the handler is attached, so a key press never finds
                // the dictionary unset.
                KeyBindings = BuildBindings();
                Keyboard.AddPreviewKeyDownHandler((DependencyObject)owner, OnPreviewKeyDown);
            }
        }
    }
}
