/*
 * Hosts a DirectX character viewport and routes mouse input to a fixed list of scene tools. Begin
 * creates the viewport, subscribes to its property changes, sizes it to the back buffer and
 * attaches every tool. Until then, the control paints a plain fill and selection requests are
 * ignored. Redraws are coalesced through a pending flag: End queues one draw at render priority,
 * while a resize draws at once. Each tool's position in the list is also its AnimationMode value,
 * and it sets the tool's priority for down, click and wheel events, which stop at the first tool
 * that takes them.
 */
using SharpDX;
using cytaRia;
using evveTix.CharacterAnimation;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Matrix = SharpDX.Matrix;
using Point = System.Windows.Point;

namespace App.Views
{
	public sealed class SceneView2 : DirectXHostControl, ISceneController, ISceneView
	{
		private CharacterViewport _scene;

		/// <summary>
		/// Tool attached by SetSelection; null until the first valid selection after Begin.
		/// </summary>
		private SceneBoundBehavior _activeTool;

		private readonly CameraController _cameraController;

		/// <summary>
		/// Order matters: index i is AnimationMode value i, and earlier tools see mouse events
		/// first, so the camera controller, placed last, only gets down and wheel events the others
		/// decline.
		/// </summary>
		private readonly IReadOnlyList<SceneBoundBehavior> _tools;

		private readonly GizmoBehaviour _gizmo;

		private Action<int, int> _resizeCallback;

		private EventHandler _selectionChanged;

		/// <summary>
		/// Set by End and RenderNow, cleared after a draw, so several End calls before the
		/// dispatcher runs still produce one DrawAndPresent.
		/// </summary>
		private bool _renderPending;

		/// <summary>
		/// Button of the last press no tool accepted; null when a tool accepted it, which makes the
		/// click test in OnMouseUp fail.
		/// </summary>
		private MouseButton? _pressedButton;

		private Point _pressPosition;

		public SceneView2()
		{
			SetRenderInterval(TimeSpan.Zero);
			_cameraController = new CameraController();
			_gizmo = new GizmoBehaviour();
			// _gizmo is assigned above because GetOverlay returns it into this array; swapping the
			// two lines would put null in the list.
			_tools = new SceneBoundBehavior[]
			{
				new BoneSelectionTool(),
				new BoneBindingController(),
				new BoneRotationTool(),
				new BoneEditTool(),
				new BoneDragTool(),
				new GroundPlaneTool(),
				GetOverlay(),
				_cameraController
			};
		}

		public CharacterViewport Scene
		{
			get
			{
				return _scene;
			}
			private set
			{
				_scene = value;
			}
		}

		/// <summary>
		/// Maps the active tool back to its list index; no active tool and the first tool both
		/// yield the zero default.
		/// </summary>
		public AnimationMode GetSelection()
		{
			if (_activeTool != null)
			{
				for (int i = 0; i < _tools.Count; i++)
				{
					if (_tools[i] == _activeTool)
					{
						return (AnimationMode)i;
					}
				}
			}
			return default(AnimationMode);
		}

		internal GizmoBehaviour GetOverlay()
		{
			return _gizmo;
		}

		object ISceneController.GetTag()
		{
			return GetOverlay();
		}

		public Action<int, int> GetResizeCallback()
		{
			return _resizeCallback;
		}

		public void SetResizeCallback(Action<int, int> callback)
		{
			_resizeCallback = callback;
		}

		/// <summary>
		/// Lock-free add: if another thread changes the field between the read and the exchange,
		/// CompareExchange returns the newer value and the loop retries with it.
		/// </summary>
		public void AddSelectionChanged(EventHandler handler)
		{
			EventHandler eventHandler = _selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref _selectionChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same retry loop as AddSelectionChanged; removing a handler that is not present leaves
		/// the list unchanged.
		/// </summary>
		public void RemoveSelectionChanged(EventHandler handler)
		{
			EventHandler eventHandler = _selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref _selectionChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		protected override void ReleaseResources()
		{
			DisposableHelper.SafeDispose(Scene);
			base.ReleaseResources();
		}

		private void SubscribeCharacter(Character3D character)
		{
			if (character != null)
			{
				character.PropertyChanged += OnCharacterPropertyChanged;
			}
		}

		/// <summary>
		/// Subscriptions are dropped lazily: an event from a character that is no longer the
		/// scene's current one unsubscribes it, while one from the current character queues a
		/// redraw.
		/// </summary>
		private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Character3D character3D = (Character3D)sender;
			if (Scene == null || character3D != Scene.Character3D)
			{
				character3D.PropertyChanged -= OnCharacterPropertyChanged;
			}
			else
			{
				End();
			}
		}

		private void SubscribeTargetCharacter(Skeleton skeleton)
		{
			if (skeleton != null)
			{
				skeleton.PropertyChanged += OnTargetCharacterPropertyChanged;
			}
		}

		private void OnTargetCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Skeleton skeleton = (Skeleton)sender;
			if (Scene == null || skeleton != Scene.TargetCharacter3D)
			{
				skeleton.PropertyChanged -= OnTargetCharacterPropertyChanged;
			}
			else
			{
				End();
			}
		}

		/// <summary>
		/// Notifies selection-changed listeners first, then queues a redraw.
		/// </summary>
		protected void Close()
		{
			DelegateHelper.RaiseEvent(this, _selectionChanged);
			End();
		}

		/// <summary>
		/// Deferred redraw queued at render priority; does nothing before Begin has set Scene.
		/// </summary>
		public void End()
		{
			if (Scene != null)
			{
				_renderPending = true;
				base.Dispatcher.BeginInvoke(new Action(RenderIfPending), DispatcherPriority.Render, Array.Empty<object>());
			}
		}

		/// <summary>
		/// Synchronous variant used after a resize, so the new size is presented without waiting
		/// for the dispatcher.
		/// </summary>
		private void RenderNow()
		{
			if (Scene != null)
			{
				_renderPending = true;
				RenderIfPending();
			}
		}

		private void RenderIfPending()
		{
			if (_renderPending)
			{
				CheckDeviceStatus();
				Scene.DrawAndPresent();
				_renderPending = false;
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Scene == null)
			{
				// Without a scene, the whole control is filled orange-red in place of the DirectX
				// output.
				System.Windows.Rect rectangle = new System.Windows.Rect(new Point(0.0, 0.0), RenderSize);
				drawingContext.DrawRectangle(System.Windows.Media.Brushes.OrangeRed, null, rectangle);
			}
			else
			{
				base.OnRender(drawingContext);
			}
		}

		protected override void ResizePresenter(int width, int height)
		{
			if (Scene == null)
			{
				base.ResizePresenter(width, height);
			}
			else
			{
				// With a scene, the viewport resizes its own buffers instead of the base presenter
				// and is redrawn at once.
				Scene.Resize(width, height);
				RenderNow();
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			bool handled = false;
			// Only the first attached tool whose CanAcceptItem returns true handles the press;
			// later tools are not asked.
			foreach (SceneBoundBehavior tool in _tools)
			{
				if (tool.IsAttached())
				{
					handled = tool.CanAcceptItem(CreateMouseState(e));
					if (handled)
					{
						break;
					}
				}
			}
			_pressedButton = ((!handled) ? new MouseButton?(e.ChangedButton) : default(MouseButton?));
			// Recorded for every press so OnMouseUp can measure how far the pointer moved.
			_pressPosition = e.GetPosition(this);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			// Every attached tool receives the release, whether or not a tool handled the press.
			foreach (SceneBoundBehavior tool in _tools)
			{
				if (tool.IsAttached())
				{
					tool.AddItem(CreateMouseState(e));
				}
			}
			// A release counts as a click only when it is a single click, lies within half the
			// drag threshold of the press, and uses the same button as an unhandled press.
			if (e.ClickCount != 1 || IsBeyondClickDistance(e.GetPosition(this) - _pressPosition) || _pressedButton != e.ChangedButton)
			{
				return;
			}
			foreach (SceneBoundBehavior tool in _tools)
			{
				if (tool.IsAttached() && tool.CanRemoveItem(CreateMouseState(e)))
				{
					break;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			foreach (SceneBoundBehavior tool in _tools)
			{
				if (tool.IsAttached())
				{
					tool.RemoveItem(CreateMouseState(e));
				}
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			foreach (SceneBoundBehavior tool in _tools)
			{
				if (tool.IsAttached() && tool.HandleMouseWheel(CreateMouseState(e)))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Uses half the system drag distance per axis; if MinimumHorizontalDragDistance were 4, a
		/// horizontal offset of 3 exceeds 2 and is not a click.
		/// </summary>
		private static bool IsBeyondClickDistance(Vector offset)
		{
			return Math.Abs(offset.X) > SystemParameters.MinimumHorizontalDragDistance / 2.0 || Math.Abs(offset.Y) > SystemParameters.MinimumVerticalDragDistance / 2.0;
		}

		/// <summary>
		/// Builds the tool input state with the position converted from device-independent units to
		/// back-buffer pixels.
		/// </summary>
		private OverlayRules CreateMouseState(MouseEventArgs e)
		{
			MouseButtonEventArgs buttonArgs = e as MouseButtonEventArgs;
			int clickCount = (buttonArgs != null) ? buttonArgs.ClickCount : 0;
			MouseButton? changedButton = buttonArgs?.ChangedButton;
			MouseWheelEventArgs wheelArgs = e as MouseWheelEventArgs;
			int wheelDelta = (wheelArgs != null) ? wheelArgs.Delta : 0;
			Vector2 position = Vector2.Zero;
			Size renderSize = RenderSize;
			// A zero-sized control keeps the position at zero, which avoids dividing by zero.
			if (renderSize.Width > 0.0)
			{
				renderSize = RenderSize;
				if (renderSize.Height > 0.0)
				{
					Point point = e.GetPosition(this);
					double scaledX = point.X * GraphicsDevice.BackBuffer.Width;
					renderSize = RenderSize;
					// Example: x 100 in a 400-wide control with an 800-wide back buffer gives 100
					// * 800 / 400 = 200.
					float x = (float)(scaledX / renderSize.Width);
					double scaledY = point.Y * GraphicsDevice.BackBuffer.Height;
					renderSize = RenderSize;
					position = new Vector2(x, (float)(scaledY / renderSize.Height));
				}
			}
			ModifierKeys modifiers = Keyboard.Modifiers;
			// On a button event with a nonzero click count, the changed button counts as pressed
			// even after release, so tools still see which button went up.
			return new OverlayRules(e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || (clickCount > 0 && changedButton == System.Windows.Input.MouseButton.Left), e.RightButton == System.Windows.Input.MouseButtonState.Pressed || (clickCount > 0 && changedButton == System.Windows.Input.MouseButton.Right), e.MiddleButton == System.Windows.Input.MouseButtonState.Pressed || (clickCount > 0 && changedButton == System.Windows.Input.MouseButton.Middle), clickCount, wheelDelta, position, (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift, (modifiers & ModifierKeys.Control) == ModifierKeys.Control, (modifiers & ModifierKeys.Alt) == ModifierKeys.Alt);
		}

		void ISceneView.Close()
		{
			Close();
		}

		void ISceneView.Resize(int width, int height)
		{
			// Forwards to the callback set by SetResizeCallback; with none set, nothing happens.
			Action<int, int> action = GetResizeCallback();
			if (action != null)
			{
				action(width, height);
			}
		}

		bool ISceneView.IsActive()
		{
			return IsMouseCaptured;
		}

		void ISceneView.SetVisible(bool visible)
		{
			if (visible)
			{
				// Hiding releases only an existing capture, since ReleaseMouseCapture is skipped
				// when the mouse is not captured.
				CaptureMouse();
			}
			else if (IsMouseCaptured)
			{
				ReleaseMouseCapture();
			}
		}

		void ISceneView.Attach(CursorKind cursor)
		{
			switch (cursor)
			{
			// Unlisted cursor kinds leave the current cursor unchanged.
			default:
				return;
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
		/// Reverse of CreateMouseState: converts a back-buffer offset to device-independent units,
		/// e.g. 10 pixels on an 800-wide buffer in a 400-wide control becomes 5, then applies the
		/// click-distance test.
		/// </summary>
		bool ISceneView.HitTest(Vector2 offset)
		{
			Size renderSize = RenderSize;
			double x = offset.X * renderSize.Width / GraphicsDevice.Presenter.BackBuffer.Width;
			double y = offset.Y * renderSize.Height / GraphicsDevice.Presenter.BackBuffer.Height;
			return IsBeyondClickDistance(new Vector(x, y));
		}

		void ISceneController.Begin()
		{
			// Initialize runs first so GraphicsDevice and its back buffer exist for the Resize
			// call below.
			Initialize();
			CharacterViewport viewport = new CharacterViewport();
			// Hooked before LoadViewportState and Update, so any property change they raise
			// already subscribes characters or queues a redraw.
			viewport.PropertyChanged += new PropertyChangedEventHandler((object sender, PropertyChangedEventArgs e) =>
			{
				CharacterViewport changedViewport = (CharacterViewport)sender;
				string propertyName = e.PropertyName;
				if (propertyName == nameof(CharacterViewport.Character3D))
				{
					SubscribeCharacter(changedViewport.Character3D);
				}
				else if (propertyName == nameof(CharacterViewport.TargetCharacter3D))
				{
					SubscribeTargetCharacter(changedViewport.TargetCharacter3D);
				}
				else if (propertyName == nameof(MotionCaptureSession.CurrentFrame) || propertyName == nameof(MotionCaptureSession.FramesCount) || propertyName == nameof(MotionCaptureSession.RegionOfPlaying))
				{
					End();
				}
			});
			viewport.LoadViewportState(GetServiceProviders());
			viewport.Update();
			viewport.Resize(GraphicsDevice.BackBuffer.Width, GraphicsDevice.BackBuffer.Height);
			Scene = viewport;
			// Invalidating makes OnRender replace the placeholder fill now that Scene is set.
			InvalidateVisual();
			foreach (SceneBoundBehavior tool in _tools)
			{
				tool.AttachDocument(this);
			}
			_cameraController.Attach();
		}

		void ISceneController.SetSelection(AnimationMode mode)
		{
			// Ignored before Begin, for out-of-range modes and for the already active tool;
			// otherwise the previous tool is detached before the new one is attached.
			if (Scene != null)
			{
				int index = (int)mode;
				if (0 <= index && index < _tools.Count)
				{
					SceneBoundBehavior tool = _tools[index];
					if (tool != _activeTool)
					{
						if (_activeTool != null)
						{
							_activeTool.Detach();
						}
						tool.Attach();
						_activeTool = tool;
					}
				}
			}
		}

		void ISceneController.Refresh()
		{
			// The remaining controller members delegate to the camera controller.
			_cameraController.CaptureCamera();
		}

		void ISceneController.SetTransform(Matrix transform)
		{
			_cameraController.ApplyTransform(transform);
		}

		object ISceneController.GetUserData()
		{
			return _cameraController.SaveState();
		}

		void ISceneController.SetUserData(object userData)
		{
			_cameraController.RestoreState(userData);
		}
	}
}
