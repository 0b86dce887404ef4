/*
 * Provides a color button bound to an XNA color, plus an eye-dropper mode that samples a rendered
 * scene. Setting SelectedColor from the dialog, the eye dropper or a binding repaints the button
 * and raises the selected-color-changed handlers. The eye-dropper toggle first raises a pick
 * request so that a listener can supply the target element and scene. When both are given, a
 * capture object takes the mouse and tracks the cursor, and on the next left click it writes the
 * sampled color back and unchecks the toggle.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using cytaRia;

namespace AnimationEditor
{
	public sealed partial class ColorPickerControl : UserControl
	{
		private EventHandler selectedColorChanged;
		private EventHandler<PickRequestedEventArgs> pickRequested;

		public Microsoft.Xna.Framework.Graphics.Color SelectedColor
		{
			get { return (Microsoft.Xna.Framework.Graphics.Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}
		/// <summary>
		/// The default is XNA Gray, and the property binds two-way by default, so a bound source
		/// receives colors picked through the dialog or the eye dropper.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Microsoft.Xna.Framework.Graphics.Color), typeof(ColorPickerControl), new FrameworkPropertyMetadata(Microsoft.Xna.Framework.Graphics.Color.Gray, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (a, b) =>
				{
					Microsoft.Xna.Framework.Graphics.Color color = (Microsoft.Xna.Framework.Graphics.Color)b.NewValue;
                    // FromRgb drops the XNA alpha, so the button background is always opaque.
                    System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
					ColorPickerControl c = (ColorPickerControl)a;
					c.button.Background = new SolidColorBrush(mediaColor);
					Microsoft.Xna.Framework.Graphics.Color backColor = Microsoft.Xna.Framework.Graphics.Color.Gray;
					Microsoft.Xna.Framework.Vector3 blackHue = color.ToVector3();
                    // Picks readable text: a color whose RGB vector is shorter than Gray's gets
                    // white text. For example, black (0,0,0) has length 0 and gets white, while
                    // pure red (1,0,0) has length 1, above Gray's length of about 0.87, and gets
                    // black.
                    if (blackHue.Length() < backColor.ToVector3().Length())
					{
						c.button.Foreground = System.Windows.Media.Brushes.White;
					}
					else
					{
						c.button.Foreground = System.Windows.Media.Brushes.Black;
					}

					// The handlers are read into a local before raising, so the call works on one
					// snapshot of the list.
					EventHandler colorChanged = c.selectedColorChanged;
					DelegateHelper.RaiseEvent(c, colorChanged);
				}));

		/// <summary>
		/// Synchronized locks on the control instance, so concurrent add and remove calls cannot
		/// lose a handler.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void AddSelectedColorChanged(EventHandler value)
		{
			selectedColorChanged += value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemoveSelectedColorChanged(EventHandler value)
		{
			selectedColorChanged -= value;
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register("Title", typeof(string), typeof(ColorPickerControl), new FrameworkPropertyMetadata("Select color", FrameworkPropertyMetadataOptions.AffectsRender, (a, b) =>
				{
					ColorPickerControl c = (ColorPickerControl)a;
					c.button.Content = b.NewValue;
				}));

		public bool ShowEyeDropper
		{
			get { return (bool)GetValue(ShowEyeDropperProperty); }
			set { SetValue(ShowEyeDropperProperty, value); }
		}
		public static readonly DependencyProperty ShowEyeDropperProperty =
			DependencyProperty.Register("ShowEyeDropper", typeof(bool), typeof(ColorPickerControl));

		private void button_Click(object sender, RoutedEventArgs e)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.SetColor(SelectedColor);
				bool? result = dialog.ShowDialog(Window.GetWindow(this));
				// Only an accepted dialog changes the color; cancelling or closing the dialog
				// leaves SelectedColor as it was.
				if (result == true)
					SelectedColor = dialog.GetColor();
			}
		}
		
		private void scenePickerButton_Checked(object sender, RoutedEventArgs e)
		{
			// Listeners are expected to fill in the target element and scene on these args; if
			// either stays null, no capture starts.
			PickRequestedEventArgs args = new PickRequestedEventArgs();
			DelegateHelper.RaiseEvent<PickRequestedEventArgs>(this, pickRequested, args);
			if (args.GetTarget() != null && args.Scene != null)
				EyeDropperCapture.Begin(this, args.GetTarget(), args.Scene);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void AddPickRequested(EventHandler<PickRequestedEventArgs> value)
		{
			pickRequested += value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemovePickRequested(EventHandler<PickRequestedEventArgs> value)
		{
			pickRequested -= value;
		}

		public sealed class PickRequestedEventArgs : EventArgs
		{
			private FrameworkElement target;
			private SceneModel scene;

			public FrameworkElement GetTarget()
			{
				return target;
			}

			public void SetTarget(FrameworkElement value)
			{
				target = value;
			}

			public SceneModel Scene
			{
				get { return scene; }
				set { scene = value; }
			}
		}

		#region EyeDropperCapture

		private sealed class EyeDropperCapture
		{
			/// <summary>
			/// The eye-dropper cursor is shared by all captures; it is loaded from a resource
			/// stream on the first capture and reused afterwards.
			/// </summary>
			static Cursor cur = null;
			public static void Begin(ColorPickerControl colorPicker, FrameworkElement eyeDropper, SceneModel scene)
			{
				if (colorPicker == null)
					throw new ArgumentNullException("colorPicker");
				if (eyeDropper == null)
					throw new ArgumentNullException("eyeDropper");
				if (scene == null)
					throw new ArgumentNullException("scene");

				CreateCursor();
				// The instance is not stored; its handlers on the control keep it alive until the
				// click that ends the capture detaches them.
				new EyeDropperCapture(colorPicker, eyeDropper, scene);
			}
			private static void CreateCursor()
			{
				if (cur == null)
				{
					using (System.IO.Stream ms = ResourceStreams.Load(""))
					{
						cur = new Cursor(ms);
						ms.Close();
					}
				}
			}
			private readonly ColorPickerControl co3ntrolPicker;
			private readonly FrameworkElement eyeDropper;
			private readonly SceneModel scene;

			private EyeDropperCapture(ColorPickerControl colorPicker, FrameworkElement eyeDropper, SceneModel scene)
			{
				this.co3ntrolPicker = colorPicker;
				this.eyeDropper = eyeDropper;
				this.scene = scene;

				AttachEventHandlers();

				// Capturing the mouse routes moves and clicks to the picker control even while the
				// pointer is over the scene element, so the handlers see them. The initial cursor
				// is then set from the current mouse position.
				colorPicker.CaptureMouse();
				UpdateCursor(null);
			}
			private void AttachEventHandlers()
			{
				this.co3ntrolPicker.MouseMove += OnMouseMove;
				this.co3ntrolPicker.MouseLeftButtonDown += OnMouseLeftButtonDown;
			}
			private void DetachEventHandlers()
			{
                this.co3ntrolPicker.MouseMove -= OnMouseMove;
                this.co3ntrolPicker.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			}
			private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
			{
				var color = GetCapturedColor(e);

				if (color != null)
				{
					co3ntrolPicker.SelectedColor = color.Value;
				}

				// Any left click ends the capture, even one outside the scene where no color is
				// applied. The handlers are removed, the capture is released, the cursor is reset
				// and the toggle button is unchecked.
				DetachEventHandlers();

				co3ntrolPicker.ReleaseMouseCapture();
				co3ntrolPicker.Cursor = null;
				co3ntrolPicker.scenePickerButton.IsChecked = false;
			}
			private void OnMouseMove(object sender, MouseEventArgs e)
			{
				this.UpdateCursor(e);
			}
			private void UpdateCursor(MouseEventArgs e)
			{
				var color = GetCapturedColor(e);
				co3ntrolPicker.Cursor = (color == null ? Cursors.No : cur);
			}
			private Microsoft.Xna.Framework.Graphics.Color? GetCapturedColor(MouseEventArgs e)
			{
				// Without event args, as in the first cursor update, the position is read from
				// Mouse directly.
				var mousPoint = (e != null ? e.GetPosition(this.eyeDropper) : Mouse.GetPosition(this.eyeDropper));
				var canvasBound = new Rect(0, 0, Math.Floor(this.eyeDropper.ActualWidth), Math.Floor(this.eyeDropper.ActualHeight));
				if (canvasBound.Contains(mousPoint))
				{
					// Positions are taken relative to the scene element and scaled to renderer
					// pixels. For example, X 50.5 on a 200-wide element with an 800-wide renderer
					// gives floor(50.5*800/200) = 202.
					var x = Math.Floor(mousPoint.X * scene.SceneRenderer.Width / this.eyeDropper.ActualWidth);
					var y = Math.Floor(mousPoint.Y * scene.SceneRenderer.Height / this.eyeDropper.ActualHeight);
					var p = new Microsoft.Xna.Framework.Vector2((float)x, (float)y);
					return this.scene.GetColorAt(p);
				}
				else
				{
					return null;
				}
			}
		}
        #endregion
    }


}
