/*
 * A WinForms viewport that hosts a 3D CharacterScene and routes mouse input to a fixed list of
 * stage tools, one of which is the scene renderer. Initialize must run first: it builds the scene
 * on the device, attaches every tool and activates the renderer, and SetActiveTool does nothing
 * before then. Property changes on the scene and its characters schedule redraws through the
 * dispatcher. Mouse events go to each active tool in list order, and down, click and wheel stop at
 * the first tool that reports them handled. While the pointer is over the control, an application
 * message filter turns wheel messages inside its bounds into wheel events for this control.
 */
namespace Shell {
    using cytaRia;
    using evveTix.Video;
    using dorvoVio.MruList;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using evveTix.CharacterAnimation;
    using SharpDX;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Threading;

    public sealed class CharacterStageControl : ViewportControlBase {
        private CharacterScene scene;
        private IStageTool activeTool;
        private readonly SceneRenderer renderer;
        /// <summary>
        /// A tool's position in this list is its ToolIndex value, and it is also the order in which
        /// tools are offered mouse events.
        /// </summary>
        private readonly IReadOnlyList<IStageTool> tools;
        private EventHandler sceneChanged;

        /// <summary>
        /// When true, RequestRedraw queues no Invalidate.
        /// </summary>
        private bool redrawSuspended;

        /// <summary>
        /// Set on mouse-down to the pressed button, or to None when a tool consumed the press.
        /// OnMouseClick only offers the click to tools when this matches the click's button.
        /// </summary>
        private MouseButtons pressedButton;
        private System.Drawing.Point pressedLocation;
        private EventHandler mouseDownStarted;
        private WheelMessageFilter wheelFilter;
        private Action<int> toolChangedCallback;

        public CharacterStageControl() {
            renderer = new SceneRenderer();
            // The renderer is both the view owner and the last tool, so it is offered each mouse
            // event only after the other active tools.
            tools = new IStageTool[]{
                new CameraTool(),
                new ZoomTool(),
                new PanTool(),
                new RotateTool(),
                new LightTool(),
                new GridTool(),
                renderer
            };
        }
        public CharacterScene Scene {
            get { return scene; }
        }
        public Action<int> GetToolChangedCallback() {
            return toolChangedCallback;
        }
        public void SetToolChangedCallback(Action<int> callback) {
            toolChangedCallback        =  callback;
        }

        public void AddSceneChanged(EventHandler handler) {
            EventHandler current, previous;
            current = sceneChanged;
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value that was read, and the loop retries if another thread changed it in between.
            // This is the same pattern field-like events use.
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref sceneChanged, (EventHandler)Delegate.Combine(previous, handler),
                                                       previous);
            } while (current != previous);
        }
        public void RemoveSceneChanged(EventHandler handler) {
            EventHandler current, previous;
            current = sceneChanged;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref sceneChanged, (EventHandler)Delegate.Remove(previous, handler),
                                                       previous);
            } while (current != previous);
        }

        public override void Initialize() {
            CharacterScene newScene;

            base.Initialize();
            newScene = new CharacterScene();
            // The handler is attached before LoadContent, so property changes raised while the
            // scene loads already reach OnScenePropertyChanged.
            newScene.PropertyChanged += OnScenePropertyChanged;
            newScene.SetDevice(Device);
            newScene.LoadContent();
            newScene.
                Resize(Size.Width, Size.Height);
            // The field is assigned only after the scene is loaded and sized. Until then,
            // SetActiveTool returns early and OnSizeChanged skips resizing.
            scene = newScene;
            foreach (var tool in tools) {
                tool.Attach(newScene, this);
            }
            // The renderer is activated directly rather than through SetActiveTool, so activeTool
            // stays null and GetActiveTool reports the default index until a tool is chosen.
            renderer.Activate();
        }
        public ToolIndex GetActiveTool() {
            if (activeTool == null) {
                // With no active tool this returns default(ToolIndex), which is the same value
                // that index 0 maps to.
                return default(ToolIndex);
            }
            return (ToolIndex)tools.ToList().
                   IndexOf(activeTool);
        }
        public void SetActiveTool(ToolIndex index) {
            IStageTool tool;
            if (scene == null) {
                return;
            }
            // Indices at or past the list's length are ignored. Choosing the tool that is already
            // active does not activate it again, and the previous tool is deactivated before the
            // new one is activated.
            if ((int)index < tools.Count) {
                tool = tools[(int)index];
                if (tool != activeTool) {
                    if (activeTool != null) {
                        activeTool.Deactivate();
                    }
                    tool.Activate();
                    activeTool = tool;
                }
            }
        }
        public void ResetView() {
            renderer.ResetView();
        }

        public void SetViewTransform(Matrix transform) {
            renderer.SetViewTransform(transform);
        }
        /// <summary>
        /// The returned object is opaque state produced by the renderer, meant to be handed back to
        /// RestoreView.
        /// </summary>
        public object SaveView() {
            return renderer.SaveView();
        }

        public void RestoreView(object state) {
            renderer.RestoreView(state);
        }

        private void OnScenePropertyChanged(object
                             sender, PropertyChangedEventArgs args) {
            var changedScene = (CharacterScene)sender;
            string propertyName = args.PropertyName;
            // A null property name returns without action, so no redraw is scheduled for it.
            if (propertyName == null) {
                return;
            }
            // The first two names swap in a character to watch, and the other three only redraw. A
            // newly watched character is subscribed here, but the one it replaces is not
            // unsubscribed at this point.
            if (propertyName == ResourceStrings4.GetString(-317490629)) {
                WatchCharacter(changedScene.Character3D);
            } else if (propertyName == ResourceStrings4.GetString(-317490675)) {
                WatchTargetCharacter(changedScene.TargetCharacter3D);
            } else if (propertyName == ResourceStrings4.GetString(-317490667) ||
                       propertyName == ResourceStrings4.GetString(-317490568) ||
                       propertyName == ResourceStrings4.GetString(-317490621)) {
                RequestRedraw();
            }
        }
        private void WatchCharacter(Character3D
                              character) {
            if (character != null) {
                character.
                    PropertyChanged += OnCharacterPropertyChanged;
            }
        }
        private void OnCharacterPropertyChanged(object
                             sender, PropertyChangedEventArgs e) {
            var character = (Character3D)sender;
            // Unsubscription is lazy: a character that is no longer the scene's Character3D
            // detaches itself the next time it raises a change, and no redraw happens for it. If
            // there is no scene yet, every change redraws.
            if ((scene != null) && (character != scene.Character3D)) {
                character.PropertyChanged -= OnCharacterPropertyChanged;
                return;
            }
            RequestRedraw();
        }
        private void WatchTargetCharacter(ImportedCharacter
                              character) {
            if (character != null) {
                character.PropertyChanged += OnTargetCharacterPropertyChanged;
            }
        }
        private void OnTargetCharacterPropertyChanged(object
                             sender, PropertyChangedEventArgs e) {
            var character = (ImportedCharacter)sender;
            // Same lazy detach as for Character3D, applied to the target character.
            if ((scene != null) &&
                (character != scene.TargetCharacter3D)) {
                character.PropertyChanged -= OnTargetCharacterPropertyChanged;
                return;
            }
            RequestRedraw();
        }

        public void RequestRedraw() {
            if (!redrawSuspended) {
                // Invalidate is queued on the dispatcher at Loaded priority rather than called
                // directly. Every request queues its own call.
                UiDispatcher.BeginInvoke(new Action(Invalidate), DispatcherPriority.Loaded);
            }
        }
        protected override void OnSizeChanged(EventArgs
                                                        e) {
            base.OnSizeChanged(e);
            // Keeps the scene sized to the control. Before Initialize there is no scene, and
            // Initialize applies the current size itself.
            if (scene != null) {
                scene.Resize(Width, Height);
            }
        }

        public void NotifySceneChanged() {
            // Subscribers are notified before the redraw is queued.
            DelegateHelper.RaiseEvent(this, sceneChanged);
            RequestRedraw();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            // Subscribers hear about the press before the base class and before any tool.
            RaiseMouseDownStarted();
            base.OnMouseDown(e);
            bool handled = (false);
            foreach (IStageTool tool in tools)
                if (tool.IsActive()) {
                    handled =
                        tool.HandleMouseDown(e);
                    if (handled) {
                        break;
                    }
                }
            // For example, if no tool handles a left press, pressedButton becomes Left and the
            // later click can reach the tools. If a tool handled the press, the value is None, and
            // the click is never offered.
            pressedButton = handled ? MouseButtons.None : e.Button;
            pressedLocation = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // Unlike down, click and wheel, mouse-up and mouse-move reach every active tool,
            // whether or not an earlier one acted on it.
            foreach (IStageTool tool in tools)
                if (tool.IsActive()) {
                    tool.HandleMouseUp(e);
                }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            foreach (IStageTool tool in tools)
                if (tool.IsActive()) {
                    tool.HandleMouseMove(e);
                }
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            System.Windows.Point offset;
            bool handled, dragged;
            base.OnMouseClick(e);
            handled = (false);
            offset = new
                                     System.Windows.Point(e.X       - pressedLocation.X, e.Y - pressedLocation.Y);
            // For example, if the pointer moved 10 pixels right between press and click and the
            // horizontal threshold is 4, dragged is true and no tool receives the click.
            dragged = ExceedsDragDistance(offset);
            if (pressedButton == e.Button) {
                if (!dragged) {
                    foreach (IStageTool tool in tools)
                        if (tool.IsActive()) {
                            handled =
                                tool.HandleMouseClick(e);
                            if (handled) {
                                break;
                            }
                        }
                }
            }
        }
        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            bool handled = (false);
            foreach (IStageTool tool in tools)
                if (tool.IsActive()) {
                    handled =
                        tool.HandleMouseWheel(e);
                    if (handled) {
                        break;
                    }
                }
        }
        public void AddMouseDownStarted(EventHandler
                            handler) {
            EventHandler current, previous;
            current = mouseDownStarted;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref mouseDownStarted, (EventHandler)Delegate.Combine(previous, handler),
                                                       previous);
            } while (current != previous);
        }
        public void RemoveMouseDownStarted(EventHandler
                            handler) {
            EventHandler current, previous;
            current = mouseDownStarted;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref mouseDownStarted, (EventHandler)Delegate.Remove(previous, handler),
                                                       previous);
            } while (current != previous);
        }

        private void RaiseMouseDownStarted() {
            DelegateHelper.RaiseEvent(this, mouseDownStarted);
        }

        protected override void OnMouseEnter(EventArgs
                                                        e) {
            base.OnMouseEnter(e);
            // The null check keeps the filter from being added twice. OnMouseLeave or
            // OnHandleDestroyed removes it again.
            if (wheelFilter == null) {
                wheelFilter = new WheelMessageFilter(this);
                Application.AddMessageFilter(wheelFilter);
            }
        }
        protected override void OnMouseLeave(EventArgs
                                                        e) {
            if (wheelFilter != null) {
                Application.RemoveMessageFilter(wheelFilter);
                wheelFilter = null;
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// A handle destroyed while the pointer is still over the control gets no mouse-leave, so
        /// the filter is removed here; the next mouse-enter installs it again.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e) {
            if (wheelFilter != null) {
                Application.RemoveMessageFilter(wheelFilter);
                wheelFilter = null;
            }
            base.OnHandleDestroyed(e);
        }

        internal static bool ExceedsDragDistance(System.Windows.Point offset) {
            // Movement strictly greater than either system threshold counts as a drag. An offset
            // exactly equal to the threshold does not.
            return Math.Abs(offset.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance
                   || Math.Abs(offset.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// An application-wide filter that sees messages before they are dispatched. It is active
        /// only while installed by the owning control.
        /// </summary>
        private sealed class WheelMessageFilter : IMessageFilter {
            private readonly CharacterStageControl owner;
            public WheelMessageFilter(CharacterStageControl control) {
                owner = control;
            }

            public bool PreFilterMessage(ref Message message) {
                // The handle check comes first because PointToClient needs a window handle.
                // Messages with a point outside the client rectangle return false and are
                // dispatched normally.
                if (message.Msg == 0x20A && owner.IsHandleCreated) {
                    System.Drawing.Point screenPoint = GetPoint(message.LParam);
                    System.Drawing.Point   clientPoint = owner.PointToClient(screenPoint);
                    if (owner.
                        ClientRectangle.Contains(clientPoint)) {
                        MouseButtons buttons = GetButtons(message.WParam);
                        int
                            delta = GetWheelDelta(message.WParam);
                        MouseEventArgs args = new MouseEventArgs(
                                                                  buttons, 0,
                                                                  clientPoint.X,
                                                                  clientPoint.Y,
                                                                  delta);
                        // The event is raised directly on the owner, so tools treat it like any
                        // other wheel event. Returning true then stops the message from being
                        // dispatched further.
                        owner.OnMouseWheel(args);
                        return (true);
                    }
                }
                return (false);
            }
            private static int GetWheelDelta(IntPtr wparam) {
                var value = (0);
                if (IntPtr.Size == 4) {
                    value = wparam.ToInt32();
                } else {
                    // On 64-bit the value is first cut to its low 32 bits. The arithmetic shift
                    // then yields the signed high word, e.g. a high word of 0xFF88 gives -120.
                    value = (int)wparam.ToInt64();
                }
                int delta;
                delta = value >> 16;
                return delta;
            }

            private static System.Drawing.Point GetPoint(IntPtr lparam) {
                int value;
                if (IntPtr.Size == 4) {
                    value = lparam.ToInt32();
                } else {
                    value = (int)lparam.ToInt64();
                }
                // The casts to short sign-extend each half, so off-screen coordinates stay
                // negative. For example, value 0xFFF60064 gives x = 100 and y = -10.
                int x = (short)(value & 0xFFFF),
                    y = (short)(value >> 16);
                return new System.Drawing.Point(x,
                                              y);
            }

            private static MouseButtons GetButtons(IntPtr wparam) {
                var
                    buttons = MouseButtons.None;
                long flags = wparam.ToInt64();
                // Each flag bit is tested on its own, so several held buttons combine into one
                // MouseButtons value.
                if ((flags & 0x0001) != 0) {
                    buttons |= MouseButtons.Left;
                }
                if ((flags & 0x0002) != 0) {
                    buttons |= MouseButtons.Right;
                }
                if ((flags & 0x0010) != 0) {
                    buttons |= MouseButtons.Middle;
                }
                if ((flags & 0x0020) != 0) {
                    buttons |= MouseButtons.XButton1;
                }
                if ((flags & 0x0040) != 0) {
                    buttons |= MouseButtons.XButton2;
                }
                return buttons;
            }
        }
    }
}
