/*
 * Hosts a CharacterScene inside a viewport control, renders it on demand and sends mouse input to
 * an ordered list of edit tools. ISceneHost.InitializeScene builds and loads the scene, subscribes
 * to its property changes, attaches every tool and activates the camera. After that, scene and
 * character changes mark the view dirty and queue one render at Render dispatcher priority. Mouse
 * events walk the enabled tools in list order; for down, click and wheel the first tool that
 * returns true stops the walk. Tools call back through IInteractiveView to capture the mouse, set
 * the cursor, raise content or index changes and test drag distance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace App.CharacterEditor
{
    public sealed class SceneView : ViewportControl
       , ISceneHost
       , IInteractiveView
    {
        /// <summary>
        /// Null until ISceneHost.InitializeScene runs; most members return early or fall back to
        /// base behaviour while it is null.
        /// </summary>
        private CharacterScene _scene;
        /// <summary>
        /// Set only by SetActiveToolIndex and compared by reference against the entries of _tools.
        /// </summary>
        private IEditTool _activeTool;
        private readonly ViewCamera _camera;
        /// <summary>
        /// The position of each tool is both its ToolIndex value and its place in the input
        /// dispatch order, so reordering changes both.
        /// </summary>
        private readonly IReadOnlyList<IEditTool> _tools;
        private Action<int> _indexChanged;
        /// <summary>
        /// Collapses repeated invalidations: the first queued RenderIfDirty renders and clears the
        /// flag, and any later queued calls then return at once.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// The button whose press no tool consumed, or null when a tool handled the press;
        /// OnMouseUp only treats a release as a click when it matches this.
        /// </summary>
        private MouseButton? _pressedButton;
        private System.Windows.Point _pressPoint;

        public SceneView()
        {
            SetFrameInterval(TimeSpan.Zero);

            _camera = new ViewCamera();

            // The camera sits last, at index 6, and also receives input like the other tools.
            _tools = new IEditTool[]
            {
            new SelectTool(),
            new MoveTool(),
            new RotateTool(),
            new ScaleTool(),
            new PanTool(),
            new ZoomTool(),
            _camera
            };
        }

        /// <summary>
        /// Gets the scene that we are currently rendering.
        /// </summary>
        public CharacterScene Scene
        {
            get { return _scene; }
            private set { _scene = value; }
        }

        #region Input handling
        /// <summary>
        /// Linear search by reference; with no active tool it returns default(ToolIndex), the same
        /// value the tool at position 0 gets.
        /// </summary>
        public ToolIndex GetActiveToolIndex()
        {
            if (_activeTool != null)
            {
                for (int i = 0; i < _tools.Count; i++)
                {
                    if (ReferenceEquals(_tools[i], _activeTool))
                    {
                        return (ToolIndex)i;
                    }
                }
            }
            return default(ToolIndex);
        }

        public Action<int> GetIndexChanged()
        {
            return _indexChanged;
        }

        public void SetIndexChanged(Action<int> value)
        {
            _indexChanged = value;
        }
        #endregion

        public event EventHandler ContentChanged;

        #region

        protected override void Dispose()
        {
            // The scene is disposed before the base control.
            cytaRia.DisposableHelper.SafeDispose(Scene);

            base.Dispose();
        }

        /// <summary>
        /// Uses sender rather than Scene, so handlers still run for a scene that has not yet been
        /// assigned to Scene. One property name re-hooks the character, one re-hooks the target
        /// character, three others only invalidate, and any other name is ignored.
        /// </summary>
        void Scene_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CharacterScene scene = (CharacterScene)sender;
            string propertyName = e.PropertyName;
            if (propertyName == StringLookup.Get(-271440739))
            {
                HookCharacter(scene.Character3D);
            }
            else if (propertyName == StringLookup.Get(-271440017))
            {
                HookTargetCharacter(scene.TargetCharacter3D);
            }
            else if (propertyName == StringLookup.Get(-271440057)
                || propertyName == StringLookup.Get(-271440048)
                || propertyName == StringLookup.Get(-271440075))
            {
                InvalidateScene();
            }
        }
        /// <summary>
        /// Null is ignored. A previous character is not unsubscribed here; its handler removes
        /// itself on its next change once it is no longer the scene's current character.
        /// </summary>
        private void HookCharacter(evveTix.CharacterAnimation.Character3D value)
        {
            if (value != null)
            {
                value.PropertyChanged += Character_PropertyChanged;
            }
        }
        void Character_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var character3D = (evveTix.CharacterAnimation.Character3D)sender;
            // A character that has been replaced, or any character once the scene is gone,
            // unsubscribes itself instead of triggering a render.
            if (Scene == null || !ReferenceEquals(character3D, Scene.Character3D))
            {
                character3D.PropertyChanged -= Character_PropertyChanged;
                return;
            }
            InvalidateScene();
        }
        private void HookTargetCharacter(TargetCharacter value)
        {
            if (value != null)
            {
                value.PropertyChanged += TargetCharacter_PropertyChanged;
            }
        }
        void TargetCharacter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var character3D = (TargetCharacter)sender;
            if (Scene == null || !ReferenceEquals(character3D, Scene.TargetCharacter3D))
            {
                character3D.PropertyChanged -= TargetCharacter_PropertyChanged;
                return;
            }
            InvalidateScene();
        }

        /// <summary>
        /// Raises ContentChanged first, then queues a redraw of the scene.
        /// </summary>
        protected void OnContentChanged()
        {
            cytaRia.DelegateHelper.RaiseEvent(this, ContentChanged);
            InvalidateScene();
        }
        /// <summary>
        /// Rendering is posted to the dispatcher rather than done inline, so a burst of calls
        /// produces a single render through _isDirty.
        /// </summary>
        public void InvalidateScene()
        {
            if (Scene == null)
                return;
            _isDirty = true;
            Dispatcher.BeginInvoke(new Action(RenderIfDirty), System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Synchronous counterpart of InvalidateScene, used after a resize so the resized buffer is
        /// drawn without waiting for the dispatcher.
        /// </summary>
        void RenderNow()
        {
            if (Scene == null)
                return;
            _isDirty = true;
            RenderIfDirty();
        }
        void RenderIfDirty()
        {
            // Return if not dirty
            if (!_isDirty)
                return;

            // BeginFrame precedes Scene.Render, and the flag is cleared only after the render
            // returns.
            BeginFrame();
            Scene.Render();
            _isDirty = false;
        }
        #endregion

        #region

        /// <summary>
        /// Without a scene the control paints an OrangeRed placeholder over its full render size
        /// instead of the base viewport output.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (Scene != null)
            {
                base.OnRender(dc);
                return;
            }
            var rect = new Rect(new System.Windows.Point(0, 0), RenderSize);
            dc.DrawRectangle(Brushes.OrangeRed, null, rect);
        }

        /// <summary>
        /// Once a scene exists, it receives the new size and is redrawn at once; before that, the
        /// base handles the resize.
        /// </summary>
        protected override void OnResize(int width, int height)
        {
            if (Scene == null)
            {
                base.OnResize(width, height);
                return;
            }

            Scene.OnResize(width, height);
            RenderNow();
        }

        #endregion

        #region Input handling

        /// <summary>
        /// Tools are tried in list order; the first enabled tool that returns true consumes the
        /// press, and later tools never see it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            bool inputWasHandled = false;
            foreach (var behavior in _tools)
            {
                if (behavior.IsEnabled())
                {
                    inputWasHandled = behavior.MouseDown(GetMouseState(e));
                    if (inputWasHandled)
                    {
                        break;
                    }
                }
            }
            // Records the press point even when a tool consumed the press, but then clears
            // _pressedButton so the release cannot count as a click.
            _pressedButton = inputWasHandled ? (MouseButton?)null : e.ChangedButton;
            _pressPoint = e.GetPosition(this);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            foreach (var behavior in _tools)
            {
                if (behavior.IsEnabled())
                {
                    behavior.MouseUp(GetMouseState(e));
                }
            }

            // Click detection needs a single click, the same button as the unconsumed press and
            // movement within half the system drag distance.
            if (e.ClickCount == 1)
            {
                // Example: with a pressed point of (10,10) and a release at (11,13), the movement
                // is (1,3); if the vertical drag distance were 4, 3 exceeds 2, so the release is
                // not a click.
                Vector movement = e.GetPosition(this) - _pressPoint;
                bool moved = ExceedsDragDistance(movement);
                if (_pressedButton == e.ChangedButton && !moved)
                {
                    foreach (var behavior in _tools)
                    {
                        if (behavior.IsEnabled())
                        {
                            if (behavior.MouseClick(GetMouseState(e)))
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every enabled tool sees every move; no return value stops the loop.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            foreach (var behavior in _tools)
            {
                if (behavior.IsEnabled())
                {
                    behavior.MouseMove(GetMouseState(e));
                }
            }
        }

        /// <summary>
        /// The first enabled tool that returns true consumes the wheel step.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            foreach (var behavior in _tools)
            {
                if (behavior.IsEnabled())
                {
                    if (behavior.MouseScroll(GetMouseState(e)))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the movement exceeds half of the system drag distance.
        /// </summary>
        /// <param name="movement"></param>
        /// <returns></returns>
        static bool ExceedsDragDistance(Vector movement)
        {
            // Either axis alone suffices: with a horizontal drag distance of 4, a movement of
            // (2.5, 0) exceeds the threshold of 2.
            return Math.Abs(movement.X) > SystemParameters.MinimumHorizontalDragDistance / 2
                || Math.Abs(movement.Y) > SystemParameters.MinimumVerticalDragDistance / 2;

        }

        /// <summary>
        /// Given some event args returns a <see cref="MouseState" />
        /// </summary>
        MouseState GetMouseState(MouseEventArgs e)
        {
            // Click count and changed button exist only for button events, and Delta only for
            // wheel events; other events get 0 or null.
            int clickCount = (e as MouseButtonEventArgs)?.ClickCount ?? 0;

            MouseButton? clicked = (e as MouseButtonEventArgs)?.ChangedButton;

            int ticks = (e as MouseWheelEventArgs)?.Delta ?? 0;

            // Converts the position from control units to back-buffer pixels: with a render width
            // of 400, a back buffer 800 wide and x = 100, the result is 100 * 800 / 400 = 200. A
            // zero-sized control keeps Vector2.Zero, which avoids dividing by zero.
            SharpDX.Vector2 scaled = SharpDX.Vector2.Zero;
            if (RenderSize.Width > 0 && RenderSize.Height > 0)
            {
                System.Windows.Point position = e.GetPosition(this);

                double pixelX = position.X * GraphicsDevice.BackBuffer.Width;
                Size renderSize = RenderSize;
                double actualWidth = renderSize.Width;


                double pixelY = position.Y * GraphicsDevice.BackBuffer.Height;
                renderSize = RenderSize;
                double actualHeight = renderSize.Height;
                scaled = new SharpDX.Vector2((float)(pixelX / actualWidth), (float)(pixelY / actualHeight));
            }
            ModifierKeys keys = Keyboard.Modifiers;
            return new MouseState
            (
            e.LeftButton == MouseButtonState.Pressed || (clickCount > 0 && clicked == MouseButton.Left),
            e.RightButton == MouseButtonState.Pressed || (clickCount > 0 && clicked == MouseButton.Right),
            e.MiddleButton == MouseButtonState.Pressed || (clickCount > 0 && clicked == MouseButton.Middle),
            clickCount,
            ticks,
            scaled,
            (keys & ModifierKeys.Shift) == ModifierKeys.Shift,
            (keys & ModifierKeys.Control) == ModifierKeys.Control,
            (keys & ModifierKeys.Alt) == ModifierKeys.Alt);
        }
        #endregion Input handling

        #region

        void IInteractiveView.OnContentChanged()
        {
            SceneView baseObject = this;


            baseObject.OnContentChanged();


        }

        void IInteractiveView.RaiseIndexChanged(int action)
        {
            // Forwards to the callback stored through SetIndexChanged when one is set; otherwise
            // the call does nothing.
            Action<int> date = GetIndexChanged();
            if (date != null)
                date(action);
        }

        bool IInteractiveView.HasMouseCapture()
        {
            return this.IsMouseCaptured;
        }

        /// <summary>
        /// Capture is released only when the control holds it.
        /// </summary>
        void IInteractiveView.SetMouseCapture(bool currency)
        {
            if (currency)
            {

                CaptureMouse();
            }
            else
            {
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
            }
        }

        void IInteractiveView.SetCursor(CursorMode cursor)
        {
            // CursorMode values other than these three leave the current cursor unchanged.
            switch (cursor)
            {
                case CursorMode.Default:
                    Cursor = Cursors.Arrow;
                    break;
                case CursorMode.Move:
                    Cursor = Cursors.SizeAll;
                    break;
                case CursorMode.Pan:
                    Cursor = Cursors.ScrollAll;
                    break;
            }
        }

        bool IInteractiveView.IsDragDistance(SharpDX.Vector2 scale)
        {
            // Reverses the scaling in GetMouseState, from back-buffer pixels to control units,
            // before the half drag distance test. Example: with a delta of 8 pixels, a 400-wide
            // control and an 800-wide buffer, 8 * 400 / 800 = 4 units.
            return ExceedsDragDistance(new Vector(scale.X * this.RenderSize.Width / GraphicsDevice.Presenter.BackBuffer.Width, scale.Y * this.RenderSize.Height / GraphicsDevice.Presenter.BackBuffer.Height));
        }
        #endregion
        #region

        void ISceneHost.InitializeScene()
        {
            // The graphics device must exist before the scene loads content and is sized from its
            // back buffer.
            EnsureGraphicsDevice();
            var directory = new CharacterScene();
            // Subscribing before Initialize and LoadContent lets character hooks run for changes
            // raised during setup; their invalidations return early because Scene is still null.
            directory.PropertyChanged += Scene_PropertyChanged;
            directory.Initialize(GetServices());
            directory.LoadContent();
            directory.OnResize(GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);
            // Assigning Scene enables rendering and input; InvalidateVisual then makes OnRender
            // switch from the placeholder to the base viewport output.
            Scene = directory;
            InvalidateVisual();

            foreach (var behaivor in _tools)
            {
                behaivor.Attach(this);
            }
            // The camera is activated directly, so _activeTool stays null until SetActiveToolIndex
            // is called.
            _camera.Activate();
        }

        void ISceneHost.SetActiveToolIndex(ToolIndex index)
        {
            // Ignored before a scene exists. Out-of-range indexes and reselecting the current tool
            // also do nothing; otherwise the old tool is deactivated before the new one is
            // activated.
            if (Scene == null) return;
            int newActivePolicyIndex = (int)index;
            if (newActivePolicyIndex >= 0 && newActivePolicyIndex < _tools.Count)
            {
                var newActivePolicy = _tools[newActivePolicyIndex];
                if (!ReferenceEquals(newActivePolicy, _activeTool))
                {
                    if (_activeTool != null)
                        _activeTool.Deactivate();
                    newActivePolicy.Activate();
                    _activeTool = newActivePolicy;
                }
            }
        }

        void ISceneHost.ResetCamera()
        {
            this._camera.Reset();
        }

        void ISceneHost.SetCameraMatrix(SharpDX.Matrix matrix)
        {
            this._camera.SetMatrix(matrix);
        }

        object ISceneHost.GetCameraState()
        {
            // The state is opaque to this class and is meant to be passed back unchanged to
            // SetCameraState.
            return this._camera.GetState();
        }

        void ISceneHost.SetCameraState(object models)
        {
            this._camera.SetState(models);
        }
        #endregion
    }
}
