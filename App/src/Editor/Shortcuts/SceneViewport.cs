/*
 * Hosts a SceneModel inside a WPF viewport and passes mouse input to an ordered list of tools,
 * each of which gets this control back as its IViewportHost. Mouse down, click and wheel stop at
 * the first enabled tool that reports the event as handled, while move and up go to every enabled
 * tool. Redraw requests are merged through the _redrawPending flag and a callback queued on the
 * dispatcher at Render priority. Until IViewportCore.ResetScene creates a scene, _scene is null:
 * the control paints a placeholder, redraw requests do nothing and tool switching is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using cytaRia;
using evveTix.CharacterAnimation;

namespace Editor.Shortcuts
{
    public sealed class SceneViewport : ViewportBase, IViewportHost, IViewportCore
    {
        /// <summary>
        /// Null until ResetScene runs, and many members check for null before doing anything.
        /// </summary>
        private SceneModel _scene;
        /// <summary>
        /// Always one of _tools or null, and GetActiveTool reports Select when it is null.
        /// </summary>
        private ViewportTool _activeTool;

        //////////////////////////////////
        // Manipulators
        //////////////////////////////////
        private readonly ViewState _viewState;
        /// <summary>
        /// The position in this list is the ToolIndex value used by GetActiveTool and
        /// SetActiveTool, and it also decides which tool gets the first chance at each input event.
        /// </summary>
        private readonly IReadOnlyList<ViewportTool> _tools;
        /// <summary>
        /// The backing delegate for the Invalidated handlers, changed only through the lock-free
        /// add and remove methods below.
        /// </summary>
        private EventHandler _invalidated;
        /// <summary>
        /// Set by each redraw request and cleared by the first queued callback that runs, so any
        /// later callbacks already in the queue find it false and skip the redraw.
        /// </summary>
        private bool _redrawPending;
        /// <summary>
        /// Holds the button only when no tool handled the press, and OnMouseUp uses it to decide
        /// whether a release counts as a click.
        /// </summary>
        private MouseButton? _pressedButton;
        /// <summary>
        /// Stored in WPF device-independent units, the same units IsDrag works in.
        /// </summary>
        private Point _pressPosition;
        private Action<int> _frameHandler;

        public SceneViewport()
        {
            SetRenderInterval(TimeSpan.Zero);
            _viewState = new ViewState();
            // _viewState is itself a tool, so it receives mouse input after all the other tools
            // and sits at the last index.
            _tools = new ViewportTool[]
            {
                new SelectTool(),
                new PanTool(),
                new ZoomTool(),
                new OrbitTool(),
                new RotateTool(),
                new FrameTool(),
                _viewState
            };
        }

        public Action<int> GetFrameHandler()
        {
            return _frameHandler;
        }

        public void SetFrameHandler(Action<int> value)
        {
            _frameHandler = value;
        }

        /// <summary>
        /// Delegates are immutable, so the loop builds a combined copy and swaps it in only if no
        /// other thread has replaced the field in the meantime, retrying if one has.
        /// </summary>
        public void AddInvalidatedHandler(EventHandler value)
        {
            EventHandler original, modified;
            do
            {
                original = _invalidated;
                modified = (EventHandler)Delegate.Combine(original, value);
            }
            while (original != Interlocked.CompareExchange(ref _invalidated, modified, original));
        }

        /// <summary>
        /// Works the same way as the add loop; removing a handler that is not in the list leaves
        /// the list as it was.
        /// </summary>
        public void RemoveInvalidatedHandler(EventHandler value)
        {
            EventHandler original, modified;
            do
            {
                original = _invalidated;
                modified = (EventHandler)Delegate.Remove(original, value);
            }
            while (original != Interlocked.CompareExchange(ref _invalidated, modified, original));
        }

        private void AttachCharacter(Character3D character)
        {
            if (character != null)
                character.PropertyChanged += OnCharacterPropertyChanged;
        }

        /// <summary>
        /// Unsubscribes lazily: a character that is no longer the scene's current one drops this
        /// handler the next time it raises a change, instead of triggering a redraw.
        /// </summary>
        private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var character = (Character3D)sender;
            if (_scene != null
                && character != _scene.Character3D)
            {
                character.PropertyChanged -= OnCharacterPropertyChanged;
                return;
            }
            RequestRedraw();
        }

        private void AttachTargetCharacter(ImportedCharacter targetCharacter)
        {
            if (targetCharacter != null)
                targetCharacter.PropertyChanged += OnTargetCharacterPropertyChanged;
        }

        private void OnTargetCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var targetCharacter = (ImportedCharacter)sender;
            if (_scene != null
                && targetCharacter != _scene.TargetCharacter3D)
            {
                targetCharacter.PropertyChanged -= OnTargetCharacterPropertyChanged;
                return;
            }
            RequestRedraw();
        }

        /// <summary>
        /// Notifies subscribers first and then queues a redraw, so the scene is repainted after
        /// they have reacted.
        /// </summary>
        protected void RaiseInvalidated()
        {
            DelegateHelper.RaiseEvent(this, _invalidated);
            RequestRedraw();
        }

        /// <summary>
        /// For example, three calls made before the dispatcher runs queue three callbacks, but only
        /// the first finds the flag set and redraws, while the other two return at once.
        /// </summary>
        private void RequestRedraw()
        {
            if (_scene == null) return;
            _redrawPending = true;
            this.Dispatcher.BeginInvoke(new Action(RedrawIfPending), DispatcherPriority.Render, new object[0]);
        }

        /// <summary>
        /// The immediate form of RequestRedraw, used after a resize so the new size is drawn
        /// without waiting for the dispatcher.
        /// </summary>
        private void RedrawNow()
        {
            if (_scene == null) return;
            _redrawPending = true;
            RedrawIfPending();
        }

        // Redraws the scene if a redraw was requested
        private void RedrawIfPending()
        {
            if (_redrawPending == false) return;
            // The flag is cleared only after both invalidations, so one pending request leads to
            // exactly one surface and scene refresh.
            InvalidateSurface();
            _scene.Invalidate();
            _redrawPending = false;
        }

        //render
        protected override void OnRender(DrawingContext dc)
        {
            // With no scene there is nothing to render, so the whole area is filled orange-red and
            // the base renderer is skipped.
            if (_scene == null)
            {
                var rect = new Rect(new Point(0, 0), RenderSize);
                dc.DrawRectangle(Brushes.OrangeRed, null, rect);
                return;
            }

            base.OnRender(dc);
        }

        protected override void OnSurfaceResized(int w, int h) //override
        {
            // Once a scene exists it handles the resize itself and the base handler is not called.
            if (_scene == null)
            {
                base.OnSurfaceResized(w, h);
                return;
            }
            _scene.OnSurfaceResized(w, h);
            RedrawNow();
        }

        ///////////////////////////////////////////////////////////
        ///////////////////////// Manipulators
        ///////////////////////////////////////////////////////////
        
        protected override void OnMouseDown(MouseButtonEventArgs e) //override
        {
            base.OnMouseDown(e);

            //Select the first manipulator which reacts to the event. Process it
            // and then skip the rest.
            bool processed = false;
            foreach (var manipulator in _tools)
            {
                if (!manipulator.IsEnabled()) continue;

                processed = manipulator.OnMouseDown(CreatePointerInput(e));
                if (processed) break;
            }

            // A button is recorded only when no tool handled the press, and a handled press leaves
            // it null so the release cannot start click handling.
            _pressedButton = !processed ? (MouseButton?)e.ChangedButton : null;
            _pressPosition = e.GetPosition(this);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e) //override
        {
            base.OnMouseUp(e);

            // Every enabled tool sees the release, including a tool that did not handle the
            // matching press, so a drag it started can end.
            foreach (var manipulator in _tools)
            {
                if (!manipulator.IsEnabled()) continue;

                manipulator.OnMouseUp(CreatePointerInput(e));
            }
                
            // A click needs a single release of the same unhandled button with no drag, and it
            // then goes to tools until one handles it.
            if (e.ClickCount == 1)
            {
                var p = e.GetPosition(this);
                var isDragged = IsDrag(new Vector(p.X - _pressPosition.X, p.Y - _pressPosition.Y));

                // If there is no drag then they must be selecting an object.
                var processed = false;
                if (_pressedButton.HasValue && _pressedButton == e.ChangedButton && !isDragged)
                    foreach (var manipulator in _tools)
                    {
                        if (!manipulator.IsEnabled()) continue;

                        processed = manipulator.OnClick(CreatePointerInput(e));
                        if (processed) break;
                    }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e) //override
        {
            base.OnMouseMove(e);

            foreach (var manipulator in this._tools)
            {
                if (!manipulator.IsEnabled()) continue;
                manipulator.OnMouseMove(CreatePointerInput(e));
            }
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e) //override
        {
            base.OnMouseWheel(e);

            bool processed = false;
            foreach (var manipulator in this._tools)
            {
                if (!manipulator.IsEnabled()) continue;

                processed = manipulator.OnMouseWheel(CreatePointerInput(e));
                if (processed) break;
            }
        }

        /// <summary>
        /// The threshold is half the system drag distance on either axis, so if the horizontal
        /// minimum were 4, a move of 3 units sideways would count as a drag.
        /// </summary>
        private static bool IsDrag(Vector delta)
        { return Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance / 2
                 || Math.Abs(delta.Y) > SystemParameters.MinimumVerticalDragDistance / 2; }

        /// <summary>
        /// Converts the pointer position from control units to back-buffer pixels. For example,
        /// with a render width of 400, a back-buffer width of 800 and X = 100, pos.X is 200. A
        /// zero-sized control leaves pos at zero, which avoids dividing by zero.
        /// </summary>
        private PointerInput CreatePointerInput(MouseEventArgs e)
        {
            var mouseButtonArgs = e as MouseButtonEventArgs;
            int clickCount = mouseButtonArgs?.ClickCount ?? 0;

            var mouseWheel = e as MouseWheelEventArgs;
            int wheelDelta = mouseWheel?.Delta ?? 0;

            var pos = SharpDX.Vector2.Zero;
            if (this.RenderSize.Width > 0 && this.RenderSize.Height > 0)
            {
                var position = e.GetPosition(this);
                pos = new SharpDX.Vector2((float)(position.X * GraphicsDevice.BackBuffer.Width / this.RenderSize.Width),
                                 (float)(position.Y * GraphicsDevice.BackBuffer.Height / this.RenderSize.Height));
            }

            // A button counts as pressed if it is held down now or if it is the button this press
            // or release event is about, so a left-button release still reports left. The modifier
            // keys are read from the current global keyboard state.
            var keyboard = Keyboard.Modifiers;
            return new PointerInput(
                e.LeftButton == MouseButtonState.Pressed || (clickCount > 0 && mouseButtonArgs?.ChangedButton == MouseButton.Left),
                e.RightButton == MouseButtonState.Pressed || (clickCount > 0 && mouseButtonArgs?.ChangedButton == MouseButton.Right),
                e.MiddleButton == MouseButtonState.Pressed || (clickCount > 0 && mouseButtonArgs?.ChangedButton == MouseButton.Middle),
                clickCount,
                wheelDelta,
                pos,
                (keyboard & ModifierKeys.Shift) == ModifierKeys.Shift,
                (keyboard & ModifierKeys.Control) == ModifierKeys.Control,
                (keyboard & ModifierKeys.Alt) == ModifierKeys.Alt);
        }

        SceneModel IViewportHost.Scene
        {
            get { return _scene; }
        }

        void IViewportHost.Redraw()
        {
            RequestRedraw();
        }

        void IViewportHost.RaiseInvalidated()
        {
            this.RaiseInvalidated();
        }

        void IViewportHost.ReportFrame(int frame)
        {
            var handler = GetFrameHandler();
            if (handler != null)
                handler(frame);
        }

        bool IViewportHost.IsMouseCaptured()
        { return this.IsMouseCaptured; }

        /// <summary>
        /// Capture is released only when it is currently held, and requesting capture always calls
        /// CaptureMouse.
        /// </summary>
        void IViewportHost.SetMouseCapture(bool captured)
        {
            if (captured)
                this.CaptureMouse();
            else if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
        }

        void IViewportHost.SetCursor(CursorKind cursorKind)
        {
            // Any cursor kind not listed here leaves the current cursor unchanged.
            switch (cursorKind)
            {
                default:
                    break;
                case CursorKind.Default:
                    Cursor = Cursors.Arrow;
                    break;
                case CursorKind.Move:
                    Cursor = Cursors.SizeAll;
                    break;
                case CursorKind.Pan:
                    Cursor = Cursors.ScrollAll;
                    break;
            }
        }

        /// <summary>
        /// Does the reverse of the scaling in CreatePointerInput, turning a delta measured in
        /// back-buffer pixels into device-independent units before applying the shared threshold.
        /// </summary>
        bool IViewportHost.IsDrag(SharpDX.Vector2 pos)
        {
            var delta = new Vector(
                        pos.X * RenderSize.Width / GraphicsDevice.Presenter.BackBuffer.Width,
                        pos.Y * RenderSize.Height / GraphicsDevice.Presenter.BackBuffer.Height);

            return IsDrag(delta);
        }

        SceneModel IViewportCore.Scene
        {
            get { return _scene; }
        }

        /// <summary>
        /// Builds the new scene completely before it becomes visible through _scene: property
        /// handlers first, then services, content loading and sizing to the back buffer. After that
        /// the tools are attached and the view state is activated.
        /// </summary>
        void IViewportCore.ResetScene()
        {
            ReleaseResources();

            var newScene = new SceneModel();
            newScene.PropertyChanged += (sender, e) =>
            {
                var scene = (SceneModel)sender;
                var propertyName = e.PropertyName;
                // A change without a property name is ignored.
                if (propertyName == null) return;

                // One property change subscribes to the scene's new character, another to its new
                // target character, and three others only request a redraw.
                if (propertyName == ResourceStrings4.GetString(1082864224))
                    AttachCharacter(scene.Character3D);
                else if (propertyName == ResourceStrings4.GetString(1082864214))
                    AttachTargetCharacter(scene.TargetCharacter3D);
                else if (propertyName == ResourceStrings4.GetString(1082864206)
                         || propertyName == ResourceStrings4.GetString(1082864163)
                         || propertyName == ResourceStrings4.GetString(1082864152))
                    this.RequestRedraw();
            };
            newScene.SetServices(GetServices());
            newScene.LoadContent();
            newScene.OnSurfaceResized(GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);

            _scene = newScene;
            // Makes OnRender run again, so the placeholder fill is replaced by scene rendering.
            this.InvalidateVisual();

            foreach (var manipulator in _tools)
                manipulator.Attach(this);

            // The view state is activated directly here, without going through SetActiveTool, so
            // _activeTool keeps its previous value.
            _viewState.Activate();
        }

        void IViewportCore.Redraw()
        { 
            RequestRedraw();
        }

        /// <summary>
        /// Finds the active tool by reference in _tools and returns its position as a ToolIndex.
        /// </summary>
        ToolIndex IViewportCore.GetActiveTool()
        {
            if (this._activeTool != null)
            {
                for (int i = 0; i < this._tools.Count; i++)
                {
                    if (this._tools[i] == this._activeTool)
                        return (ToolIndex)i;
                }
            }
            return ToolIndex.Select;
        }

        /// <summary>
        /// Does nothing when there is no scene, when the index is outside _tools, or when the tool
        /// is already active. Otherwise the old tool is deactivated before the new one is
        /// activated.
        /// </summary>
        void IViewportCore.SetActiveTool(ToolIndex tool)
        {
            if (null == _scene)
                return;

            int index = (int)tool;
            if (index < 0 || this._tools.Count <= index)
                return;

            var manipulator = _tools[index];

            if (manipulator == _activeTool)
                return;

            if (this._activeTool != null)
                this._activeTool.Deactivate();

            //Activate this manipulator
            manipulator.Activate();
            _activeTool = manipulator;
        }

        void IViewportCore.ResetView()
        {
            _viewState.Reset();
        }

        void IViewportCore.SetViewTransform(SharpDX.Matrix transform)
        {
            _viewState.SetTransform(transform);
        }

        /// <summary>
        /// The returned object is opaque to callers and is meant to be passed back to RestoreView.
        /// </summary>
        object IViewportCore.SaveView()
        {
            return _viewState.GetState();
        }

        void IViewportCore.RestoreView(object state)
        {
            _viewState.SetState(state);
        }
    }
}
