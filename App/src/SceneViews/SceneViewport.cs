/*
 * A WinForms graphics control that hosts the 3D scene and passes mouse input to a set of scene
 * tools. CreateHandle builds the service container and creates the SceneModel only when the device
 * reports shader model 3 for pixel or vertex shaders. It then attaches the six tools and checks
 * the orbit tool. Otherwise scene stays null and tools stays empty, so painting clears to a solid
 * color and the mouse handlers do nothing. OnToolCheckedChanged keeps one tool checked at a time,
 * and character changes or RaiseInvalidated cause a repaint.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using evveTix.CharacterAnimation;
using cytaRia;

namespace SceneViews
{
	public sealed class SceneViewport : GraphicsDeviceControl
	{
		private GraphicsServiceContainer services;
		private SceneModel scene;
		/// <summary>
		/// The single checked tool, tracked so it can be unchecked when another tool is checked.
		/// </summary>
		private SceneTool activeTool;
		public readonly FrameTool ToolButton6;
		public readonly OrbitTool ToolButton1;
		public readonly PanTool ToolButton2;
		public readonly ZoomTool ToolButton3;
		public readonly SelectTool ToolButton4;
		public readonly MeasureTool ToolButton5;
		/// <summary>
		/// Starts empty so the mouse loops are harmless before CreateHandle or when the shader
		/// check fails.
		/// </summary>
		private SceneTool[] tools = new SceneTool[0];
		private EventHandler sceneInvalidated;
		/// <summary>
		/// Button of the last press, or None when a tool consumed it, which blocks click dispatch.
		/// </summary>
		private MouseButtons pressedButton;
		private System.Drawing.Point pressedLocation;
		private EventHandler mouseDownHandlers;
		private Action<int> progressCallback;

		public SceneModel Scene
		{
			get { return scene; }
		}

		public Action<int> GetProgressCallback()
		{
			return progressCallback;
		}

		public void SetProgressCallback(Action<int> callback)
		{
			progressCallback = callback;
		}

		/// <summary>
		/// Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
		/// handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddSceneInvalidated(EventHandler handler)
		{
			sceneInvalidated += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveSceneInvalidated(EventHandler handler)
		{
			sceneInvalidated -= handler;
		}

		protected override void CreateHandle()
		{
			base.CreateHandle();
			services = new GraphicsServiceContainer();
			services.AddService(typeof(IGraphicsDeviceService), this);
			GraphicsDevice.RenderState.StencilEnable = false;
			int pixelShaderMajor = GraphicsDevice.GraphicsDeviceCapabilities.PixelShaderVersion.Major;
			int vertexShaderMajor = GraphicsDevice.GraphicsDeviceCapabilities.VertexShaderVersion.Major;
			// Example: pixel shader 2 with vertex shader 3 passes; 2 and 2 leaves scene null.
			if (pixelShaderMajor >= 3 || vertexShaderMajor >= 3)
			{
				scene = new SceneModel();
				// Each newly assigned character is subscribed here; replaced ones are dropped
				// later in OnCharacterPropertyChanged.
				scene.PropertyChanged += (sender, e) =>
				{
					switch (e.PropertyName)
					{
						case "Character3D":
							SubscribeCharacter(scene.Character3D);
							break;
						case "TargetCharacter3D":
							SubscribeCharacter(scene.TargetCharacter3D);
							break;
					}
				};
				scene.Initialize(services);
				scene.LoadContent();
				// The array order is the dispatch order in every mouse loop, from orbit first to
				// frame last.
				tools = new SceneTool[] { ToolButton1, ToolButton2, ToolButton3, ToolButton4, ToolButton5, ToolButton6 };
				foreach (SceneTool tool in tools)
				{
					tool.Attach(scene, this);
					tool.AddCheckedChanged(new EventHandler(OnToolCheckedChanged));
				}
				// Checking fires OnToolCheckedChanged, which makes the orbit tool activeTool.
				ToolButton1.IsChecked = true;
			}
		}

		private void OnToolCheckedChanged(object sender, EventArgs e)
		{
			SceneTool tool = (SceneTool)sender;
			if (tool.IsChecked)
			{
				// Unchecking re-enters this handler with IsChecked false, which does nothing, so
				// only one tool stays checked.
				if (activeTool != null)
					activeTool.IsChecked = false;
				activeTool = tool;
			}
		}

		private void SubscribeCharacter(Character3D character)
		{
			if (character != null)
				character.PropertyChanged += new PropertyChangedEventHandler(OnCharacterPropertyChanged);
		}

		private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Character3D character = (Character3D)sender;
			// A replaced character unsubscribes on its next change instead of at replacement, and
			// causes no repaint.
			if (character != scene.Character3D && character != scene.TargetCharacter3D)
			{
				character.PropertyChanged -= new PropertyChangedEventHandler(OnCharacterPropertyChanged);
				return;
			}
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// After a lost device, a reset is tried first; if the status is still not Normal, the
			// frame is skipped.
			if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.NotReset)
				GraphicsDevice.Reset(GetPresentationParameters());
			if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
			{
				GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
				GraphicsDevice.Viewport = ControlViewport;
				if (scene != null)
					scene.Draw();
				else
					GraphicsDevice.Clear(Color.OrangeRed);
				Microsoft.Xna.Framework.Rectangle bounds = new Microsoft.Xna.Framework.Rectangle(0, 0, ControlViewport.Width, ControlViewport.Height);
				FrameOverlay.Draw(GraphicsDevice, bounds);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (scene != null)
				scene.Viewport = ControlViewport;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			// Takes focus on hover only when nothing else holds it.
			if (InputFocusTracker.GetActiveElement() == null)
				Focus();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Outside listeners hear the press before any tool does.
			RaiseMouseDown();
			base.OnMouseDown(e);
			bool handled = false;
			foreach (SceneTool tool in tools)
			{
				if (tool.IsChecked)
				{
					handled = tool.HandleMouseDown(e);
					if (handled)
						break;
				}
			}
			// None makes the button comparison in OnMouseClick fail, so a press a tool consumed
			// never becomes a click.
			pressedButton = handled ? MouseButtons.None : e.Button;
			pressedLocation = e.Location;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			foreach (SceneTool tool in tools)
			{
				if (tool.IsChecked)
					tool.HandleMouseUp(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			foreach (SceneTool tool in tools)
			{
				if (tool.IsChecked)
					tool.HandleMouseMove(e);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// Example: pressing at (10,10) and releasing at (12,15) with 4-pixel thresholds gives
			// dy 5 > 4, so it counts as a drag and no click is sent.
			bool dragged = IsBeyondDragThreshold(new System.Windows.Point(e.X - pressedLocation.X, e.Y - pressedLocation.Y));
			if (pressedButton == e.Button && !dragged)
			{
				foreach (SceneTool tool in tools)
				{
					if (tool.IsChecked && tool.HandleMouseClick(e))
						return;
				}
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			foreach (SceneTool tool in tools)
			{
				if (tool.IsChecked && tool.HandleMouseWheel(e))
					return;
			}
		}

		public void RaiseInvalidated()
		{
			DelegateHelper.RaiseEvent(this, sceneInvalidated);
			// Listeners run first, then the control repaints.
			Invalidate();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddMouseDownHandler(EventHandler handler)
		{
			mouseDownHandlers += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveMouseDownHandler(EventHandler handler)
		{
			mouseDownHandlers -= handler;
		}

		private void RaiseMouseDown()
		{
			DelegateHelper.RaiseEvent(this, mouseDownHandlers);
		}

		internal static bool IsBeyondDragThreshold(System.Windows.Point offset)
		{
			// Strict comparison: an offset exactly at the threshold still counts as a click.
			return Math.Abs(offset.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance
				|| Math.Abs(offset.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance;
		}
	}
}
