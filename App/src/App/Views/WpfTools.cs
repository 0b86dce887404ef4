/*
 * Hosts three WPF views: a dropdown panel whose popup closes once the pointer leaves all of its
 * parts, a fixed info panel for the host, and a canvas that draws a 3D SceneModel on a graphics
 * surface. The canvas sends mouse input to a fixed, ordered list of tools and merges render
 * requests through the dispatcher. ISceneHost.InitializeScene must run first. Before it runs,
 * render requests and tool changes are ignored and the control paints a plain rectangle. Property
 * changes on the scene and its characters then lead to renders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SharpDX;
using cytaRia;
using evveTix.CharacterAnimation;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using Matrix = SharpDX.Matrix;

namespace App.Views
{
    public sealed partial class DropdownPanel : UserControl
    {
        public DropdownPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the DataContext is a ColumnOption; otherwise asks that object to
        /// close.
        /// </summary>
        private void CloseButton(object sender, RoutedEventArgs e)
        {
            ColumnOption data = DataContext as ColumnOption;
            if (data == null)
                return;
            data.Close();
        }

        /// <summary>
        /// Moving from the header into the popup keeps it open, because the popup closes only when
        /// the pointer is over none of the popup, header rectangle or toggle.
        /// </summary>
        private void MessageMouseLeave(object sender, MouseEventArgs e)
        {
            if (ContentPopup.IsMouseOver || HeaderRectangle.IsMouseOver || HeaderToggle.IsMouseOver)
                return;

            // Both are reset together so that the toggle's checked state keeps matching whether
            // the popup is open.
            ContentPopup.IsOpen = false;
            HeaderToggle.IsChecked = false;
        }
    }

    internal sealed partial class InfoPanel : IHostBase, IHostComponent
    {
        public InfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts as a single component with the Info handle. It cannot be cloned and can always
        /// close, and title-change handlers are accepted and dropped, as the title never changes.
        /// </summary>
        HostHandle IHostComponent.GetHandle()
        {
            return HostHandle.Info;
        }

        string IHostComponent.GetTitle()
        {
            return StringTable.Get(1111088622);
        }

        void IHostComponent.Activate()
        {
        }

        IHostComponent IHostComponent.Clone()
        {
            throw new NotSupportedException();
        }

        bool IHostComponent.CanClose()
        {
            return true;
        }

        void IHostComponent.AddTitleChanged(EventHandler handler)
        {
        }

        void IHostComponent.RemoveTitleChanged(EventHandler handler)
        {
        }
    }

    /// <summary>
    /// Render surface and input router for the scene, used through ISceneHost and ICanvasHost.
    /// </summary>
    public sealed class SceneCanvas : GraphicsSurface, ISceneHost, ICanvasHost
    {
        /// <summary>
        /// Tool picked by ChangeTool; it stays null until that is first called.
        /// </summary>
        private ITool _current;
        /// <summary>
        /// The camera tool is also the last entry of _tools. Holding it here lets the camera
        /// members reach it directly.
        /// </summary>
        private readonly SceneModel2 _cameraTool;
        private readonly IReadOnlyList<ITool> _tools;
        /// <summary>
        /// Backing delegate for scene-changed handlers, updated only through the compare-exchange
        /// loops below.
        /// </summary>
        private EventHandler _sceneChanged;
        /// <summary>
        /// Set by each render request and cleared after a frame is drawn, so several queued
        /// callbacks produce one render.
        /// </summary>
        private bool _renderPending;
        /// <summary>
        /// Button pressed without any tool handling the press. It is null when a tool took the
        /// press, which blocks a click on release.
        /// </summary>
        private MouseButton? _pressedButton;
        private Point _pressPosition;
        private SceneModel _scene;
        private Action<int> _selectionHandler;

        public SceneCanvas()
        {
            SetRenderInterval(TimeSpan.Zero);
            _cameraTool = new SceneModel2();
            // Each array index is the AnimationSlot value that GetCurrentTool and ChangeTool use,
            // for example slot 0 selects SelectTool and slot 6 the camera tool. Input is offered
            // to the tools in this order.
            _tools = new ITool[]
            {
                new SelectTool(),
                new RotateTool(),
                new ZoomTool(),
                new PanTool(),
                new MoveTool(),
                new KeyframeTool(),
                _cameraTool
            };
        }

        public SceneModel Scene
        {
            get { return _scene; }
            private set { _scene = value; }
        }

        /// <summary>
        /// Finds the slot by a reference search for the current tool. With no tool chosen it
        /// returns default(AnimationSlot), which casts from 0, the same value as slot 0.
        /// </summary>
        public AnimationSlot GetCurrentTool()
        {
            if (_current != null)
            {
                for (int i = 0; i < _tools.Count; i++)
                {
                    if (_tools[i] == _current)
                        return (AnimationSlot)i;
                }
            }
            return default(AnimationSlot);
        }

        public Action<int> GetSelectionHandler()
        {
            return _selectionHandler;
        }

        public void SetSelectionHandler(Action<int> handler)
        {
            _selectionHandler = handler;
        }

        /// <summary>
        /// Lock-free add: combines the handler with a snapshot and publishes the result only if no
        /// other thread changed the field in the meantime; otherwise it retries with the newer
        /// value.
        /// </summary>
        public void AddSceneChanged(EventHandler handler)
        {
            EventHandler current = _sceneChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref _sceneChanged, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same retry loop as the add. Removing a handler that is not in the list leaves the
        /// delegate as it was.
        /// </summary>
        public void RemoveSceneChanged(EventHandler handler)
        {
            EventHandler current = _sceneChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref _sceneChanged, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Dispatches on the property name. Two names subscribe to a newly assigned character
        /// object, and three others only schedule a render. A null name is ignored.
        /// </summary>
        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SceneModel scene = (SceneModel)sender;
            string name = e.PropertyName;
            if (name == null)
                return;

            if (name == StringTable.Get(1111038067))
                SubscribeCharacter(scene.Character3D);
            else if (name == StringTable.Get(1111038021))
                SubscribeTargetCharacter(scene.TargetCharacter3D);
            else if (name == StringTable.Get(1111038045) || name == StringTable.Get(1111038000) || name == StringTable.Get(1111037963))
                RequestRender();
        }

        /// <summary>
        /// An earlier character is not unsubscribed here; its handler removes itself the next time
        /// it fires.
        /// </summary>
        private void SubscribeCharacter(Character3D character)
        {
            if (character != null)
                character.PropertyChanged += OnCharacterPropertyChanged;
        }

        /// <summary>
        /// If there is no scene, or the sender is no longer the scene's current character, the
        /// handler detaches itself and draws nothing. A replaced character therefore stops causing
        /// renders after its next change.
        /// </summary>
        private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character3D character = (Character3D)sender;
            if (Scene == null || character != Scene.Character3D)
            {
                character.PropertyChanged -= OnCharacterPropertyChanged;
                return;
            }
            RequestRender();
        }

        private void SubscribeTargetCharacter(TargetCharacter3D character)
        {
            if (character != null)
                character.PropertyChanged += OnTargetCharacterPropertyChanged;
        }

        private void OnTargetCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TargetCharacter3D character = (TargetCharacter3D)sender;
            if (Scene == null || character != Scene.TargetCharacter3D)
            {
                character.PropertyChanged -= OnTargetCharacterPropertyChanged;
                return;
            }
            RequestRender();
        }

        /// <summary>
        /// Handlers run first, then a render is queued.
        /// </summary>
        protected void RaiseSceneChanged()
        {
            DelegateHelper.RaiseEvent(this, _sceneChanged);
            RequestRender();
        }

        /// <summary>
        /// Each call queues a callback at Render priority. Several calls before the dispatcher runs
        /// queue several callbacks, but only the first finds the flag set and draws; the rest
        /// return at once.
        /// </summary>
        public void RequestRender()
        {
            if (Scene == null)
                return;
            _renderPending = true;
            Dispatcher.BeginInvoke(new Action(RenderIfPending), DispatcherPriority.Render, new object[0]);
        }

        /// <summary>
        /// Synchronous path used after a resize so the new size is drawn at once. Any callback
        /// still queued then finds the flag cleared.
        /// </summary>
        private void RenderNow()
        {
            if (Scene == null)
                return;
            _renderPending = true;
            RenderIfPending();
        }

        /// <summary>
        /// The flag is cleared only after Scene.Render returns. If rendering throws, it stays set
        /// and the next callback tries again.
        /// </summary>
        private void RenderIfPending()
        {
            if (!_renderPending)
                return;
            PrepareFrame();
            Scene.Render();
            _renderPending = false;
        }

        /// <summary>
        /// Before a scene exists, the whole control is painted orange-red instead of the graphics
        /// surface.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Scene != null)
            {
                base.OnRender(drawingContext);
                return;
            }
            Rect bounds = new Rect(new Point(0d, 0d), RenderSize);
            drawingContext.DrawRectangle(Brushes.OrangeRed, null, bounds);
        }

        /// <summary>
        /// With no scene the base surface handles the size change. Otherwise the scene is resized
        /// and a frame is drawn at once.
        /// </summary>
        protected override void Resize(int width, int height)
        {
            if (Scene == null)
            {
                base.Resize(width, height);
                return;
            }
            Scene.Resize(width, height);
            RenderNow();
        }

        /// <summary>
        /// Active tools get the press in list order until one returns true. The press position is
        /// always stored, but the button only when the press went unhandled.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            bool handled = false;
            foreach (ITool tool in _tools)
            {
                if (tool.IsActive())
                {
                    handled = tool.MouseDown(CreateMouseState(e));
                    if (handled)
                        break;
                }
            }
            _pressedButton = handled ? (MouseButton?)null : e.ChangedButton;
            _pressPosition = e.GetPosition(this);
        }

        /// <summary>
        /// Every active tool gets the release. A click follows only for a single click of the same
        /// unhandled button with little movement, and the first tool that accepts it stops the
        /// loop.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            foreach (ITool tool in _tools)
            {
                if (tool.IsActive())
                    tool.MouseUp(CreateMouseState(e));
            }

            if (e.ClickCount == 1)
            {
                Point position = e.GetPosition(this);
                // With a system drag distance of 4, pressing at (10,10) and releasing at (11,10)
                // moves 1, under the limit of 2, so the click is sent.
                bool moved = IsMouseMovedEnough(new Vector(position.X - _pressPosition.X, position.Y - _pressPosition.Y));
                if (_pressedButton == e.ChangedButton && !moved)
                {
                    foreach (ITool tool in _tools)
                    {
                        if (tool.IsActive() && tool.Click(CreateMouseState(e)))
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves go to every active tool with no early stop, unlike press, click and wheel.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            foreach (ITool tool in _tools)
            {
                if (tool.IsActive())
                    tool.MouseMove(CreateMouseState(e));
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            foreach (ITool tool in _tools)
            {
                if (tool.IsActive() && tool.MouseWheel(CreateMouseState(e)))
                    break;
            }
        }

        /// <summary>
        /// Either axis past half the system minimum drag distance counts as moved. The test is
        /// strict, so exactly half does not count.
        /// </summary>
        private static bool IsMouseMovedEnough(Vector offset)
        {
            return Math.Abs(offset.X) > SystemParameters.MinimumHorizontalDragDistance / 2d
                || Math.Abs(offset.Y) > SystemParameters.MinimumVerticalDragDistance / 2d;
        }

        /// <summary>
        /// Converts the pointer to back-buffer pixels. A control 400 wide with an 800-wide back
        /// buffer maps x 100 to 200. A zero-sized control gives Vector2.Zero, which avoids dividing
        /// by zero.
        /// </summary>
        private MouseState CreateMouseState(MouseEventArgs e)
        {
            MouseButtonEventArgs buttonArgs = e as MouseButtonEventArgs;
            // Click count and changed button exist only on button events; for other events they
            // are 0 and null.
            int clickCount = buttonArgs != null ? buttonArgs.ClickCount : 0;
            MouseButton? changedButton = buttonArgs != null ? buttonArgs.ChangedButton : (MouseButton?)null;

            MouseWheelEventArgs wheelArgs = e as MouseWheelEventArgs;
            int delta = wheelArgs != null ? wheelArgs.Delta : 0;

            Vector2 position = Vector2.Zero;
            if (RenderSize.Width > 0d && RenderSize.Height > 0d)
            {
                Point point = e.GetPosition(this);
                position = new Vector2(
                    (float)(point.X * GraphicsDevice.BackBuffer.Width / RenderSize.Width),
                    (float)(point.Y * GraphicsDevice.BackBuffer.Height / RenderSize.Height));
            }

            ModifierKeys modifiers = Keyboard.Modifiers;
            // On a release the button no longer reads Pressed. The changed button is counted as
            // down for any button event, so tools still see which button the event concerns.
            bool left = e.LeftButton == MouseButtonState.Pressed || (clickCount > 0 && changedButton == MouseButton.Left);
            bool right = e.RightButton == MouseButtonState.Pressed || (clickCount > 0 && changedButton == MouseButton.Right);
            bool middle = e.MiddleButton == MouseButtonState.Pressed || (clickCount > 0 && changedButton == MouseButton.Middle);

            return new MouseState(left, right, middle, clickCount, delta, position,
                (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift,
                (modifiers & ModifierKeys.Control) == ModifierKeys.Control,
                (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt);
        }

        void ICanvasHost.RaiseSceneChanged()
        {
            RaiseSceneChanged();
        }

        /// <summary>
        /// The index goes to the handler set by SetSelectionHandler, if there is one.
        /// </summary>
        void ICanvasHost.NotifySelection(int index)
        {
            Action<int> handler = GetSelectionHandler();
            if (handler != null)
                handler(index);
        }

        bool ICanvasHost.IsCapturingMouse()
        {
            return IsMouseCaptured;
        }

        /// <summary>
        /// Capturing always calls CaptureMouse. Releasing happens only while capture is held.
        /// </summary>
        void ICanvasHost.SetMouseCapture(bool capture)
        {
            if (capture)
            {
                CaptureMouse();
                return;
            }
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        /// <summary>
        /// Cursor kinds other than these three leave the current cursor unchanged.
        /// </summary>
        void ICanvasHost.ChangeCursor(CursorKind cursorType)
        {
            switch (cursorType)
            {
                case CursorKind.Arrow:
                    Cursor = Cursors.Arrow;
                    break;
                case CursorKind.SizeAll:
                    Cursor = Cursors.SizeAll;
                    break;
                case CursorKind.ScrollAll:
                    Cursor = Cursors.ScrollAll;
                    break;
            }
        }

        /// <summary>
        /// Reverses the scaling in CreateMouseState before the threshold test. With an 800-wide
        /// back buffer on a 400-wide control, an offset of 6 becomes 3.
        /// </summary>
        bool ICanvasHost.PassesDragThreshold(Vector2 position)
        {
            return IsMouseMovedEnough(new Vector(
                position.X * RenderSize.Width / GraphicsDevice.Presenter.BackBuffer.Width,
                position.Y * RenderSize.Height / GraphicsDevice.Presenter.BackBuffer.Height));
        }

        /// <summary>
        /// The device must exist before the scene loads its content. The scene is subscribed before
        /// loading so changes during setup are seen. Scene is set only after resizing, which turns
        /// on rendering and tool changes. The tools are attached and the camera tool activated, and
        /// _current stays null.
        /// </summary>
        void ISceneHost.InitializeScene()
        {
            CreateDevice();
            SceneModel scene = new SceneModel();
            scene.PropertyChanged += OnScenePropertyChanged;
            scene.LoadContent(GetServices());
            scene.Initialize();
            scene.Resize(GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);
            Scene = scene;
            InvalidateVisual();
            foreach (ITool tool in _tools)
                tool.Attach(this);
            _cameraTool.Activate();
        }

        /// <summary>
        /// Ignored with no scene, an out-of-range slot or the tool already current. Otherwise the
        /// old tool is deactivated before the new one is activated.
        /// </summary>
        void ISceneHost.ChangeTool(AnimationSlot tool)
        {
            if (Scene == null)
                return;
            int index = (int)tool;
            if (index < 0 || index >= _tools.Count)
                return;
            ITool next = _tools[index];
            if (next == _current)
                return;
            if (_current != null)
                _current.Deactivate();
            next.Activate();
            _current = next;
        }

        void ISceneHost.ResetCamera()
        {
            _cameraTool.ResetCamera();
        }

        void ISceneHost.SetCameraTransform(Matrix transform)
        {
            _cameraTool.SetCameraTransform(transform);
        }

        /// <summary>
        /// Returns an opaque object meant only to be passed back to RestoreCameraState.
        /// </summary>
        object ISceneHost.SaveCameraState()
        {
            return _cameraTool.SaveCameraState();
        }

        void ISceneHost.RestoreCameraState(object state)
        {
            _cameraTool.RestoreCameraState(state);
        }
    }
}
