/*
 * Turns key presses in the window into editor actions, and holds small helper objects that carry
 * state into later callbacks. Each Create method builds a table that maps a key to an action.
 * OnPreviewKeyDown picks a table from zhm by the modifier keys held, then picks the action by key
 * and runs it. Most actions mark success by setting Handled on the event, which stops further
 * routing. The helper classes keep a value and an owner in public fields so that a later call can
 * use them, and ProjectLoadOperation exposes a wait handle that starts unsignaled.
 */
#pragma warning disable 1591

namespace Editor.Shortcuts {
    
    
    internal sealed partial class TimelineWindow : 
            ITimelineHost, 
            global::System.Windows.Markup.IComponentConnector {

        private sealed partial class ShortcutHandlers {
            
            /// <summary>
            /// Builds the largest table, covering Space, period, slash, comma, brackets, several
            /// letters and the digit keys 1 to 9. D0 has no entry, so pressing it runs nothing from
            /// this table. Dictionary.Add throws on a repeated key, so each key may appear only
            /// once here.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> CreateMainKeyHandlers() {
                global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> dic = new global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>>();
                // Auto-repeats are skipped, so holding Space calls zfb once, with false. Handled
                // is still set on every repeat, so a held Space never falls through to other
                // handlers. The playback table maps Space to OnPlayKey, which passes true instead.
                dic.Add(global::System.Windows.Input.Key.Space,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                    if ((args.IsRepeat == false)) {
                        this.zhl.zfb(false);
                    }
                    args.Handled = true;
                })));
                // Period, comma, slash and M forward to zhl in event-handler form: this as the
                // sender and a fresh RoutedEventArgs.
                dic.Add(global::System.Windows.Input.Key.OemPeriod,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                    this.zhl.zbd(this, new System.Windows.RoutedEventArgs());
                    args.Handled = true;
                })));
                dic.Add(global::System.Windows.Input.Key.Oem2,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnSlash)));
                dic.Add(global::System.Windows.Input.Key.OemComma,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnComma)));
                dic.Add(global::System.Windows.Input.Key.M,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                    this.zhl.zbb(this, new System.Windows.RoutedEventArgs());
                    args.Handled = true;
                })));
                dic.Add(global::System.Windows.Input.Key.S,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnKeyS)));
                dic.Add(global::System.Windows.Input.Key.Q,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnKeyQ)));
                dic.Add(global::System.Windows.Input.Key.W,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnKeyW)));
                dic.Add(global::System.Windows.Input.Key.E,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnKeyE)));
                dic.Add(global::System.Windows.Input.Key.I,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnSetRegionBegin)));
                dic.Add(global::System.Windows.Input.Key.O,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnSetRegionEnd)));
                dic.Add(global::System.Windows.Input.Key.Oem4,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnOpenBracket)));
                // Handled is set only when the project check passes. Otherwise the key keeps
                // routing, unlike most entries here.
                dic.Add(global::System.Windows.Input.Key.Oem6,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                    if (this.zhl.yyj.ProjectDescriptor.__n9ce2054248a75948f1881f51()) {
                        this.zhl.yyj.Scene.tlq();
                        args.Handled = true;
                    }
                })));
                // Each digit key goes through SelectRadioByIndex with the digit as a 1-based
                // index. Some digits use inline lambdas and others use named methods, and both
                // forms have the same effect.
                dic.Add(global::System.Windows.Input.Key.D1,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 1);
                        return;
                })));
                dic.Add(global::System.Windows.Input.Key.D2,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnDigit2)));
                dic.Add(global::System.Windows.Input.Key.D3,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnDigit3)));
                dic.Add(global::System.Windows.Input.Key.D4,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 4);
                        return;
                })));
                dic.Add(global::System.Windows.Input.Key.D5,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 5);
                        return;
                })));
                dic.Add(global::System.Windows.Input.Key.D6,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 6);
                        return;
                })));
                dic.Add(global::System.Windows.Input.Key.D7,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnDigit7)));
                dic.Add(global::System.Windows.Input.Key.D8,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 8);
                        return;
                })));
                dic.Add(global::System.Windows.Input.Key.D9,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(delegate(global::System.Windows.Input.KeyEventArgs args) {
                        this.SelectRadioByIndex(args, 9);
                        return;
                })));
                return dic;
            }
            
            /// <summary>
            /// Holds only the two bracket keys, mapped to different scene calls than in the main
            /// table: tlt for Oem4 and tls for Oem6, where the main table uses tlp and tlq.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> CreatePoseKeyHandlers() {
                global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> dic = new global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>>();
                dic.Add(global::System.Windows.Input.Key.Oem4,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnOpenBracketAlternate)));
                dic.Add(global::System.Windows.Input.Key.Oem6,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnCloseBracketAlternate)));
                return dic;
            }
            
            /// <summary>
            /// Holds Space alone. Unlike the main table's Space entry, it passes true to zfb.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> CreatePlaybackKeyHandlers() {
                global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> dic = new global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>>();
                dic.Add(global::System.Windows.Input.Key.Space,((global::System.Action<global::System.Windows.Input.KeyEventArgs>)(this.OnPlayKey)));
                return dic;
            }
            
            private void OnPreviewKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                // Nothing runs until yyj is set, since nearly every handler dereferences it.
                if ((zhl.yyj == null)) {
                    return;
                }
                // An enabled TextBox with focus keeps its keys, so typing "s" or a space into it
                // fires no shortcut. A disabled TextBox does not block shortcuts.
                if ((global::System.Windows.Input.Keyboard.FocusedElement is global::System.Windows.Controls.TextBox)) {
                    global::System.Windows.Controls.TextBox focused = ((global::System.Windows.Controls.TextBox)(global::System.Windows.Input.Keyboard.FocusedElement));
                    if (focused.IsEnabled) {
                        return;
                    }
                }
                // A focused ComboBox blocks shortcuts only when it is both enabled and editable. A
                // focused non-editable drop-down still lets shortcuts through.
                if ((global::System.Windows.Input.Keyboard.FocusedElement is global::System.Windows.Controls.ComboBox)) {
                    global::System.Windows.Controls.ComboBox focused = ((global::System.Windows.Controls.ComboBox)(global::System.Windows.Input.Keyboard.FocusedElement));
                    if (focused.IsEnabled) {
                        if (focused.IsEditable) {
                            return;
                        }
                    }
                }
                global::System.Collections.Generic.Dictionary<global::System.Windows.Input.Key, global::System.Action<global::System.Windows.Input.KeyEventArgs>> handlers;
                global::System.Action<global::System.Windows.Input.KeyEventArgs> handler;
                // Modifiers is matched as an exact flag combination, so holding Ctrl and Shift
                // looks up Control|Shift, not Control alone. A missing table or a missing key
                // leaves e untouched, so the key routes on normally.
                if (zhm.TryGetValue(global::System.Windows.Input.Keyboard.Modifiers, out handlers)) {
                    if (handlers.TryGetValue(e.Key, out handler)) {
                        handler(e);
                    }
                }
            }
            
            /// <summary>
            /// Same project check as OnOpenBracket. Handled stays false when the check fails.
            /// </summary>
            private void OnCloseBracketAlternate(global::System.Windows.Input.KeyEventArgs args) {
                if (this.zhl.yyj.ProjectDescriptor.__n9ce2054248a75948f1881f51()) {
                    this.zhl.yyj.Scene.tls();
                    args.Handled = true;
                }
            }
            
            private void OnOpenBracketAlternate(global::System.Windows.Input.KeyEventArgs args) {
                if (this.zhl.yyj.ProjectDescriptor.__n9ce2054248a75948f1881f51()) {
                    this.zhl.yyj.Scene.tlt();
                    args.Handled = true;
                }
            }
            
            private void OnOpenBracket(global::System.Windows.Input.KeyEventArgs args) {
                if (this.zhl.yyj.ProjectDescriptor.__n9ce2054248a75948f1881f51()) {
                    this.zhl.yyj.Scene.tlp();
                    args.Handled = true;
                }
            }
            
            private void OnSetRegionEnd(global::System.Windows.Input.KeyEventArgs args) {
                this.zhl.yyj.Project.RegionOfInterest.SetEndFrame(this.zhl.yyj.CurrentFrame);
                args.Handled = true;
            }
            
            private void OnSetRegionBegin(global::System.Windows.Input.KeyEventArgs args) {
                this.zhl.yyj.Project.RegionOfInterest.SetBeginFrame(this.zhl.yyj.CurrentFrame);
                args.Handled = true;
            }
            
            /// <summary>
            /// The toggle is checked only when it is enabled and visible, but Handled is set either
            /// way, so E is consumed even when it changes nothing. Q and W follow the same pattern
            /// with yzc and yzd.
            /// </summary>
            private void OnKeyE(global::System.Windows.Input.KeyEventArgs args) {
                if ((this.zhl.yze.IsEnabled 
                            && (this.zhl.yze.Visibility == global::System.Windows.Visibility.Visible))) {
                    this.zhl.yze.IsChecked = true;
                }
                args.Handled = true;
            }
            
            private void OnKeyW(global::System.Windows.Input.KeyEventArgs args) {
                if ((this.zhl.yzd.IsEnabled 
                            && (this.zhl.yzd.Visibility == global::System.Windows.Visibility.Visible))) {
                    this.zhl.yzd.IsChecked = true;
                }
                args.Handled = true;
            }
            
            private void OnKeyQ(global::System.Windows.Input.KeyEventArgs args) {
                if ((this.zhl.yzc.IsEnabled 
                            && (this.zhl.yzc.Visibility == global::System.Windows.Visibility.Visible))) {
                    this.zhl.yzc.IsChecked = true;
                }
                args.Handled = true;
            }
            
            /// <summary>
            /// Calls zbn with no arguments, unlike the comma and slash handlers, and always
            /// consumes the key.
            /// </summary>
            private void OnKeyS(global::System.Windows.Input.KeyEventArgs args) {
                this.zhl.zbn();
                args.Handled = true;
            }
            
            private void OnComma(global::System.Windows.Input.KeyEventArgs args) {
                this.zhl.zbc(this, new System.Windows.RoutedEventArgs());
                args.Handled = true;
            }
            
            private void OnSlash(global::System.Windows.Input.KeyEventArgs args) {
                this.zhl.zbe(this, new System.Windows.RoutedEventArgs());
                args.Handled = true;
            }
            
            /// <summary>
            /// Repeats are ignored, so holding the key calls zfb(true) once, yet every repeat is
            /// still marked handled.
            /// </summary>
            private void OnPlayKey(global::System.Windows.Input.KeyEventArgs e) {
                if ((e.IsRepeat == false)) {
                    this.zhl.zfb(true);
                }
                e.Handled = true;
            }
            
            /// <summary>
            /// Scans yzi.Items, skips anything that is not a RadioButton, and keeps buttons whose
            /// DataContext, unboxed as int, plus one equals index. So key 3 selects the button
            /// whose DataContext is 2. A DataContext that is not a boxed int throws
            /// InvalidCastException, and two matching buttons make SingleOrDefault throw.
            /// </summary>
            private void SelectRadioByIndex(global::System.Windows.Input.KeyEventArgs args, int index) {
                global::System.Windows.Controls.RadioButton button = global::System.Linq.Enumerable.SingleOrDefault(global::System.Linq.Enumerable.Where(global::System.Linq.Enumerable.Select(global::System.Linq.Enumerable.Where(global::System.Linq.Enumerable.Cast<object>(zhl.yzi.Items), obj => (obj is global::System.Windows.Controls.RadioButton)), obj => ((global::System.Windows.Controls.RadioButton)(obj))), rb => (int)rb.DataContext + 1 == index));
                // When no button matches, or the match is disabled or hidden, the method returns
                // without setting Handled, so the digit key continues routing.
                if (button == null) {
                    return;
                }
                if (((button.IsEnabled == false) 
                            || (button.Visibility != global::System.Windows.Visibility.Visible))) {
                    return;
                }
                // zcn receives the button itself as the sender, in the shape of a click handler
                // call.
                zhl.zcn(button, new global::System.Windows.RoutedEventArgs());
                args.Handled = true;
            }
            
            /// <summary>
            /// Digits 2, 3 and 7 go through named wrappers that do nothing beyond passing their
            /// digit as the index.
            /// </summary>
            private void OnDigit2(global::System.Windows.Input.KeyEventArgs obj) {
                this.SelectRadioByIndex(obj, 2);
            }
            
            private void OnDigit3(global::System.Windows.Input.KeyEventArgs obj) {
                this.SelectRadioByIndex(obj, 3);
            }
            
            private void OnDigit7(global::System.Windows.Input.KeyEventArgs obj) {
                this.SelectRadioByIndex(obj, 7);
            }
        }
        
        private sealed class SuffixFilter {
            public string Suffix;
            
            /// <summary>
            /// Returns true when Suffix ends with name, ignoring case under the invariant culture.
            /// For example, Suffix "Clip.WAV" with name ".wav" gives true, and name "clip" gives
            /// false. A null Suffix throws NullReferenceException.
            /// </summary>
            public bool MatchesSuffix(string name) {
                return this.Suffix.EndsWith(name, global::System.StringComparison.InvariantCultureIgnoreCase);
            }
        }
        
        private sealed class FilePathUpdater {
            public string FilePath;
            
            public TimelineWindow Owner;
            
            /// <summary>
            /// Owner and FilePath must be set before the call. FilePath is read at call time, so a
            /// change made earlier still takes effect.
            /// </summary>
            public void ApplyFilePath() {
                this.Owner.yyj.vja(this.FilePath);
            }
        }
        
        private sealed class DeferredLoader {
            public string SceneName;
            
            public TimelineWindow Window;
            
            /// <summary>
            /// zat runs at once. Only when isVisible is true is LoadItem queued on the window's
            /// dispatcher, where it runs after the current work and reads SceneName at that later
            /// point.
            /// </summary>
            public void ScheduleRefresh(bool isVisible) {
                this.Window.zat();
                if (isVisible) {
                    this.Window.Dispatcher.BeginInvoke(((global::System.Action)(this.LoadItem)));
                }
            }
            
            public void LoadItem() {
                // Passes the stored SceneName to zda on the window. Window must be set, or this
                // throws.
                this.Window.zda(this.SceneName);
            }
        }
        
        private sealed partial class ProjectLoadOperation : EditorSession.AsyncOperationBase {
            private readonly TimelineWindow owner;
            private readonly string path;
            /// <summary>
            /// Created unsignaled, so anything waiting on GetWaitHandle blocks until the event is
            /// set.
            /// </summary>
            private readonly global::System.Threading.ManualResetEvent completed = new global::System.Threading.ManualResetEvent(false);
            public ProjectLoadOperation(TimelineWindow owner, string path) {
                this.owner = owner;
                this.path = path;
            }
            
            /// <summary>
            /// Returns the same event instance on every call, so all callers wait on one shared
            /// signal.
            /// </summary>
            public global::System.Threading.WaitHandle GetWaitHandle() {
                return completed;
            }
        }
    }
}
