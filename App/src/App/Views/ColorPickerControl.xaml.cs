using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using cytaRia;
using SharpDX;
using Color = SharpDX.Color;

namespace App.Views
{
	/// <summary>
	/// Color picker control with a color dialog button and an optional eye-dropper.
	/// </summary>
	public sealed partial class ColorPickerControl : UserControl
	{
		#region Dependency properties / Public properties

		public ColorPickerControl()
		{
			this.InitializeComponent();
		}

		/// <summary>Identifies the <see cref="SelectedColor"/> property.</summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(ResourceStrings4.GetString(-194528106), typeof(Color), typeof(ColorPickerControl),
				new FrameworkPropertyMetadata(Color.Gray, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedColorPropertyChangedCallback));

		/// <summary>
		/// Gets or sets the currently selected color.
		/// </summary>
		/// <value>The selected color.</value>
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		/// <summary>Identifies the <see cref="Title"/> dependency property.</summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194528070), typeof(object), typeof(ColorPickerControl),
					new FrameworkPropertyMetadata(ResourceStrings4.GetString(-194548379),
						FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>Identifies the <see cref="ShowEyeDropper"/> dependency property.</summary>
		public static readonly DependencyProperty ShowEyeDropperProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194528074), typeof(bool), typeof(ColorPickerControl));

		/// <summary>
		/// Occurs when the selected color has changed.
		/// </summary>
		private EventHandler colorChanged;

		/// <summary>
		/// Occurs when the color dropper is used.
		/// </summary>
		private EventHandler<ScenePickedEventArgs> scenePicked;

		/// <summary>Raised when <see cref="SelectedColor"/> changes.</summary>
		/// <param name="action"><see cref="EventHandler"/> to attach to this <see cref="ColorPickerControl"/></param>
		public void AddColorChanged(EventHandler action)
		{
			// Lock-free add: the new delegate is combined with a snapshot, and CompareExchange
			// retries if another thread replaced the field in between, so no subscription is lost.
			EventHandler handler = this.colorChanged;
			EventHandler action2;
			do
			{
				action2 = handler;
				EventHandler value = (EventHandler)Delegate.Combine(action2, action);
				handler = System.Threading.Interlocked.CompareExchange(ref this.colorChanged, value, action2);
			} while ((object)handler != action2);
		}

		/// <summary>
		/// Unbinds the specified action from the color changed event.
		/// </summary>
		/// <param name="action">The action.</param>
		public void RemoveColorChanged(EventHandler action)
		{
			// Same retry loop as the add; removing a handler that was never added leaves the list
			// unchanged.
			EventHandler handler = this.colorChanged;
			EventHandler action2;
			do
			{
				action2 = handler;
				EventHandler value = (EventHandler)Delegate.Remove(action2, action);
				handler = System.Threading.Interlocked.CompareExchange(ref this.colorChanged, value, action2);
			} while ((object)handler != action2);
		}

		/// <summary>
		/// Invoked when the value of the <see cref="SelectedColor"/> property has changed.
		/// </summary>
		/// <param name="d">The <see cref="DependencyObject" /> on which the property has changed.</param>
		/// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
		private static void SelectedColorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Color selectedColor = (Color)e.NewValue;
			// The WPF colour is built from RGB only, so the button background is always opaque
			// whatever the alpha of the selected colour.
			System.Windows.Media.Color selectedColor2 = System.Windows.Media.Color.FromRgb(selectedColor.R, selectedColor.G, selectedColor.B);
			ColorPickerControl picker = (ColorPickerControl)d;
			picker.PickColorButton.Background = new SolidColorBrush(selectedColor2);
			// Brightness is compared as the length of the RGB vector against Gray's, so dark
			// colours get white text and light ones black text for contrast.
			float length = selectedColor.ToVector3().Length();
			float length2 = Color.Gray.ToVector3().Length();
			picker.PickColorButton.Foreground = (length < length2) ? Brushes.White : Brushes.Black;
			// Listeners are notified after the button has been repainted, so a handler that reads
			// the button sees the new colour.
			DelegateHelper.RaiseEvent(picker, picker.colorChanged);
		}

		/// <summary>
		/// Gets or sets an object used to display the title of the <see cref="ColorPickerControl"/>.
		/// </summary>
		public object Title
		{
			get { return GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the eye-dropper button.
		/// </summary>
		/// <value><c>true</c> if eye-dropper should be visible; otherwise, <c>false</c>.</value>
		public bool ShowEyeDropper
		{
			get { return (bool)GetValue(ShowEyeDropperProperty); }
			set { SetValue(ShowEyeDropperProperty, value); }
		}

		private void ShowColorSelectorPopup(object sender, RoutedEventArgs e)
		{
			bool? result;
			using (var colorPicker = new ColorPickerDialog()) {
				colorPicker.SetColor(this.SelectedColor);
				// The dialog is owned by this control's window. Only an explicit true result
				// applies the colour; cancel or close (false or null) keeps the old one.
				result = colorPicker.ShowDialog(Window.GetWindow(this));
				if (result.HasValue && result.Value) {
					this.SelectedColor = colorPicker.GetColor();
				}
			}
		}

		/// <summary>
		/// Starts the eye-dropper when a listener supplies the view and the scene to pick from.
		/// </summary>
		private void EyeDropperToggleChecked(object sender, RoutedEventArgs e)
		{
			// The control has no view of its own: a scenePicked subscriber must fill in the target
			// and the scene. If either is left null, no picking starts.
			var args = new ScenePickedEventArgs();
			DelegateHelper.RaiseEvent(this, this.scenePicked, args);
			// When picking does not start the toggle stays checked, and checking it again raises
			// no Checked event until it is unchecked.
			if (args.GetTarget() != null && args.Scene != null) {
				EyeDropper.Start(this, args.GetTarget(), args.Scene);
			}
		}

		/// <summary>
		/// Adds a new color picking event handler
		/// </summary>
		public void AddScenePicked(EventHandler<ScenePickedEventArgs> action)
		{
			EventHandler<ScenePickedEventArgs> handler = this.scenePicked;
			EventHandler<ScenePickedEventArgs> action2;
			do
			{
				action2 = handler;
				EventHandler<ScenePickedEventArgs> value = (EventHandler<ScenePickedEventArgs>)Delegate.Combine(action2, action);
				handler = System.Threading.Interlocked.CompareExchange(ref this.scenePicked, value, action2);
			} while ((object)handler != action2);
		}

		/// <summary>
		/// Removes the specified color picking event handler.
		/// </summary>
		/// <param name="action">The action.</param>
		public void RemoveScenePicked(EventHandler<ScenePickedEventArgs> action)
		{
			EventHandler<ScenePickedEventArgs> handler = this.scenePicked;
			EventHandler<ScenePickedEventArgs> action2;
			do
			{
				action2 = handler;
				EventHandler<ScenePickedEventArgs> value = (EventHandler<ScenePickedEventArgs>)Delegate.Remove(action2, action);
				handler = System.Threading.Interlocked.CompareExchange(ref this.scenePicked, value, action2);
			} while ((object)handler != action2);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Event args supplying the view and scene to pick colors from
		/// </summary>
		public sealed class ScenePickedEventArgs : System.EventArgs
		{
			#region Fields (2)

			private FrameworkElement target;
			private CharacterViewport scene;

			#endregion

			public FrameworkElement GetTarget()
			{
				return this.target;
			}
			public void SetTarget(FrameworkElement drawControl)
			{
				this.target = drawControl;
			}
			/// <summary>Gets or sets the scene to pick pixels from</summary>
			public CharacterViewport Scene
			{
				get { return this.scene; }
				set { this.scene = value; }
			}
		}

		/// <summary>
		/// Handles the custom color picking
		/// </summary>
		private sealed class EyeDropper
		{
			#region Cursor

			/// <summary>
			/// Eye-dropper cursor shown while picking
			/// </summary>
			private static Cursor _dropperCursor;

			/// <summary>
			/// Loads the eye-dropper cursor.
			/// </summary>
			private static void LoadCursor()
			{
				// The cursor is loaded once and shared by every eye-dropper session.
				if (_dropperCursor == null) {
					using (Stream s = EmbeddedResourceLoader.OpenStream(ResourceStrings4.GetString(-194528127))) {
						_dropperCursor = new Cursor(s);
						s.Close();
					}
				}
			}

			#endregion
			/// <summary>
			/// Construction starts the session. The instance is held alive only by the event
			/// handlers it hooks onto the picker, until StopPicking unhooks them.
			/// </summary>
			private EyeDropper(ColorPickerControl picker, FrameworkElement drawControl, CharacterViewport scene)
			{
				this.picker = picker;
				this.drawControl = drawControl;
				this.scene = scene;
				this.HookHandle();
				// Capturing the mouse on the picker routes moves and clicks over the 3D view to
				// this control while picking.
				picker.CaptureMouse();
				// Sets the cursor at once from the current mouse position, before any move
				// arrives.
				this.UpdateCursor(null, null);
			}

			#region Static Methods
			/// <summary>
			/// Attaches the specified picker to a SharpDX renderer.
			/// </summary>
			/// <param name="picker">The picker.</param>
			/// <param name="drawControl">The control showing the scene.</param>
			/// <param name="scene">The scene to pick colors from.</param>
			public static void Start(ColorPickerControl picker, FrameworkElement drawControl, CharacterViewport scene)
			{
				if (picker == null) {
					throw new ArgumentNullException(ResourceStrings4.GetString(-194528160));
				}
				if (drawControl == null) {
					throw new ArgumentNullException(ResourceStrings4.GetString(-194528133));
				}
				if (scene == null) {
					throw new ArgumentNullException(ResourceStrings4.GetString(-194528138));
				}

				LoadCursor();
				new EyeDropper(picker, drawControl, scene);
			}
			#endregion
			#region Private Methods
			/// <summary>
			/// Hooks the handle.
			/// </summary>
			private void HookHandle()
			{
				this.picker.MouseMove += this.UpdateCursor;
				this.picker.MouseLeftButtonDown += this.StopPicking;
			}

			/// <summary>
			/// Disconnects the handle.
			/// </summary>
			private void DisconnectHandle()
			{
				this.picker.MouseMove -= this.UpdateCursor;
				this.picker.MouseLeftButtonDown -= this.StopPicking;
			}

			/// <summary>
			/// Stops the picking.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
			private void StopPicking(object sender, MouseButtonEventArgs e)
			{
				// A click outside the view ends picking without changing the colour.
				var color = this.GetPickedColor(e);
				if (color.HasValue) {
					this.picker.SelectedColor = color.Value;
				}
				this.DisconnectHandle();
				this.picker.ReleaseMouseCapture();
				this.picker.Cursor = null;
				// Unchecking the toggle lets a later check raise Checked again and start a new
				// session.
				this.picker.EyeDropperToggle.IsChecked = false;
			}


			/// <summary>
			/// Updates the hand cursor.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
			private void UpdateCursor(object sender, MouseEventArgs e)
			{
				var color = this.GetPickedColor(e);

				// The No cursor shows that the pointer is outside the scene or that nothing could
				// be picked there.
				this.picker.Cursor = color.HasValue ? _dropperCursor : Cursors.No;
			}

			/// <summary>
			/// Gets the picked color.
			/// </summary>
			/// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
			/// <returns>The picked color</returns>
			private Color? GetPickedColor(MouseEventArgs e)
			{
				// Get mouse position on the render view
				var point = e != null ? e.GetPosition(this.drawControl) : Mouse.GetPosition(this.drawControl);

				// Check if we are over the scene view
				var bounds = new Rect(0.0, 0.0, Math.Floor(this.drawControl.ActualWidth), Math.Floor(this.drawControl.ActualHeight));

				// The bounds are floored so that a point on the fractional right or bottom edge is
				// excluded and cannot map to a pixel one past the viewport.
				if (bounds.Contains(point)) {
					// Converts control units into viewport pixels. Example: a 400-unit-wide
					// control over an 800-pixel viewport turns x = 150.5 into floor(301) = 301.
					double x = Math.Floor(point.X * this.scene.DefaultViewport.Width / this.drawControl.ActualWidth);
					double y = Math.Floor(point.Y * this.scene.DefaultViewport.Height / this.drawControl.ActualHeight);
					var position = new Vector2((float)x, (float)y);
					return this.scene.PickColorAt(position);
				}

				// Not over the scene, no color found
				return null;
			}

			#endregion
			#region Fields (3)

			private readonly ColorPickerControl picker;
			private readonly CharacterViewport scene;
			private readonly FrameworkElement drawControl;

			#endregion
		}
		#endregion
	}
}
