/*
 * Provides a WPF user control that shows a color as a button and lets the user change it, either
 * through a dialog or by sampling a pixel from a 3D scene view. SelectedColor is a dependency
 * property whose change callback repaints the button and raises the selected-color event. Title
 * sets the button content in the same way. Clicking the button opens ColorDialog and writes back
 * its result. Checking the eye-dropper toggle raises a request event whose handlers supply a view
 * and Scene3D; a nested session then captures the mouse until one left click samples a color and
 * unchecks the toggle. Connect must run (through InitializeComponent) before either change
 * callback, because both use colorButton.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace App.Ui
{
    public sealed class ColorPickerButton : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Stored as an XNA color with gray as default. Bindings are two-way by default, so a pick
		/// made in the control flows back to the bound source. The default value does not invoke
		/// OnSelectedColorChanged, so the button keeps its XAML look until the first real change.
		/// </summary>
		public static readonly System.Windows.DependencyProperty SelectedColorProperty = System.Windows.DependencyProperty.Register(LookupStrings.fys(-1053648645), typeof(Microsoft.Xna.Framework.Graphics.Color), typeof(ColorPickerButton), (System.Windows.PropertyMetadata)new System.Windows.FrameworkPropertyMetadata((object)Microsoft.Xna.Framework.Graphics.Color.Gray, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender | System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnSelectedColorChanged)));

		/// <summary>
		/// The change callback copies each new title into the button's content.
		/// </summary>
		public static readonly System.Windows.DependencyProperty TitleProperty = System.Windows.DependencyProperty.Register(LookupStrings.fys(-1053648665), typeof(string), typeof(ColorPickerButton), (System.Windows.PropertyMetadata)new System.Windows.FrameworkPropertyMetadata((object)LookupStrings.fys(-1053648677), System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, new System.Windows.PropertyChangedCallback(OnTitleChanged)));

		/// <summary>
		/// Registered without metadata, so its default is false and a change runs no callback.
		/// </summary>
		public static readonly System.Windows.DependencyProperty ShowEyeDropperProperty = System.Windows.DependencyProperty.Register(LookupStrings.fys(-1053648689), typeof(bool), typeof(ColorPickerButton));

		/// <summary>
		/// Backing delegates for the two events. They change only through the synchronized
		/// Add/Remove methods, which lock on this instance.
		/// </summary>
		private System.EventHandler selectedColorChanged;

		private System.EventHandler<ColorPickerButton.EyeDropperEventArgs> eyeDropperRequested;

		/// <summary>
		/// Both fields are assigned in Connect from the loaded XAML and are null until then.
		/// </summary>
		private System.Windows.Controls.Button colorButton;

		private System.Windows.Controls.Primitives.ToggleButton eyeDropperToggle;

		private bool contentLoaded;

		public Microsoft.Xna.Framework.Graphics.Color SelectedColor {
			get {
				return ((Microsoft.Xna.Framework.Graphics.Color)this.GetValue(SelectedColorProperty));
			}
			set {
				this.SetValue(SelectedColorProperty, value);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddSelectedColorChanged(System.EventHandler handler) {
			this.selectedColorChanged += (handler);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveSelectedColorChanged(System.EventHandler handler) {
			this.selectedColorChanged -= (handler);
		}

		/// <summary>
		/// Builds an opaque WPF brush from the new color for the background; FromRgb drops alpha.
		/// It then picks the text color by comparing the RGB vector length with gray's. Gray is
		/// 128,128,128, about 0.50 per channel, so its length is 0.87. Pure red (1,0,0, length 1)
		/// gets black text, and navy 0,0,128 (length 0.50) gets white. Finally it raises
		/// selectedColorChanged with the picker as sender.
		/// </summary>
		private static void OnSelectedColorChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs args) {
			Microsoft.Xna.Framework.Graphics.Color color = (Microsoft.Xna.Framework.Graphics.Color)args.NewValue;
			System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
			ColorPickerButton picker = (ColorPickerButton)sender;
			picker.colorButton.Background = (System.Windows.Media.Brush)(new System.Windows.Media.SolidColorBrush(mediaColor));
			Microsoft.Xna.Framework.Graphics.Color gray = Microsoft.Xna.Framework.Graphics.Color.Gray;
			if ((color.ToVector3().Length() < gray.ToVector3().Length())) {
				picker.colorButton.Foreground = ((System.Windows.Media.Brush)(System.Windows.Media.Brushes.White));
			} else {
				picker.colorButton.Foreground = ((System.Windows.Media.Brush)(System.Windows.Media.Brushes.Black));
			}
			cytaRia.DelegateHelper.RaiseEvent(picker, picker.selectedColorChanged);
		}

		public string Title {
			get {
				return ((string)this.GetValue(TitleProperty));
			}
			set {
				this.SetValue(TitleProperty, value);
			}
		}

		private static void OnTitleChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs args) {
			ColorPickerButton picker = (ColorPickerButton)sender;
			picker.colorButton.Content = (((object)args.NewValue));
		}

		/// <summary>
		/// Calls bnk with the current color, then bnl with this control's window. Only a true
		/// result assigns bnj's value, which runs OnSelectedColorChanged; false or null leaves the
		/// color unchanged. The using block disposes the dialog either way.
		/// </summary>
		private void OnColorButtonClick(object sender, System.Windows.RoutedEventArgs args) {
			System.Nullable<bool> dialogResult = null;
			using (ColorDialog eyeDropPicker = new ColorDialog()) {
				eyeDropPicker.bnk(this.SelectedColor);
				dialogResult = (eyeDropPicker.bnl(System.Windows.Window.GetWindow(this)));
				if ((dialogResult == true)) {
					this.SelectedColor = (eyeDropPicker.bnj());
				}
			}
		}

		public bool ShowEyeDropper {
			get {
				return ((bool)this.GetValue(ShowEyeDropperProperty));
			}
			set {
				this.SetValue(ShowEyeDropperProperty, value);
			}
		}

		/// <summary>
		/// Handlers fill the shared args through SetView and Scene. The session starts only when
		/// both are non-null.
		/// </summary>
		private void OnEyeDropperChecked(object sender, System.Windows.RoutedEventArgs args) {
			ColorPickerButton.EyeDropperEventArgs eyeDropperArgs = new ColorPickerButton.EyeDropperEventArgs();
			cytaRia.DelegateHelper.RaiseEvent<ColorPickerButton.EyeDropperEventArgs>(this, this.eyeDropperRequested, eyeDropperArgs);
			if ((eyeDropperArgs.GetView() != null)) {
				if ((eyeDropperArgs.Scene != null)) {
					ColorPickerButton.EyeDropperSession.Start(this, eyeDropperArgs.GetView(), eyeDropperArgs.Scene);
				}
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddEyeDropperRequested(System.EventHandler<ColorPickerButton.EyeDropperEventArgs> handler) {
			this.eyeDropperRequested = (System.EventHandler<ColorPickerButton.EyeDropperEventArgs>)System.Delegate.Combine(this.eyeDropperRequested, (handler));
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveEyeDropperRequested(System.EventHandler<ColorPickerButton.EyeDropperEventArgs> handler) {
			this.eyeDropperRequested = (System.EventHandler<ColorPickerButton.EyeDropperEventArgs>)System.Delegate.Remove(this.eyeDropperRequested, (handler));
		}

		/// <summary>
		/// contentLoaded makes repeated calls do nothing. LoadComponent parses the XAML and calls
		/// Connect for each connected element.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		public void InitializeComponent() {
			if (this.contentLoaded) {
				return;
			}
			this.contentLoaded = true;
			System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053648716), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			this.colorButton = ((System.Windows.Controls.Button)(target));
			this.colorButton.Click += new System.Windows.RoutedEventHandler(this.OnColorButtonClick);
			return;
			case 2:
			this.eyeDropperToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
			this.eyeDropperToggle.Checked += new System.Windows.RoutedEventHandler(this.OnEyeDropperChecked);
			return;
			}
			this.contentLoaded = true;
		}
		
		#region Helper classes

		/// <summary>
		/// Handles one eye-drop pick. The instance is not stored in a field and stays reachable
		/// only through the handlers it attaches to the owner, until Unsubscribe removes them after
		/// the click.
		/// </summary>
		private sealed class EyeDropperSession {
			/// <summary>
			/// Shared by all sessions and loaded once by EnsureCursorLoaded.
			/// </summary>
			private static System.Windows.Input.Cursor eyeDropperCursor;

			private readonly ColorPickerButton owner;
			private readonly System.Windows.FrameworkElement view;
			private readonly Scene3D scene;

			private EyeDropperSession(ColorPickerButton picker, System.Windows.FrameworkElement sceneView, Scene3D sceneSource) {
				this.owner = (picker);
				this.view = (sceneView);
				this.scene = sceneSource;
				this.Subscribe();
				// Capturing the mouse routes move and click events to the picker even while the
				// pointer is over the scene view. The first cursor update passes null, so
				// SampleColor reads the current pointer position directly.
				picker.CaptureMouse();
				this.UpdateCursor(null);
			}

			public static void Start(ColorPickerButton picker, System.Windows.FrameworkElement sceneView, Scene3D sceneSource) {
				if ((picker == null)) {
					throw new System.ArgumentNullException(LookupStrings.fys(-1053648851));
				}
				if ((sceneView == null)) {
					throw new System.ArgumentNullException(LookupStrings.fys(-1053648864));
				}
				if ((sceneSource == null)) {
					throw new System.ArgumentNullException(LookupStrings.fys(-1053648869));
				}
				ColorPickerButton.EyeDropperSession.EnsureCursorLoaded();
				new ColorPickerButton.EyeDropperSession(picker, sceneView, sceneSource);
			}

			private static void EnsureCursorLoaded() {
				if ((eyeDropperCursor == null)) {
					using (System.IO.Stream stream = EmbeddedResources.ftf(LookupStrings.fys(-1053648882))) {
						System.Windows.Input.Cursor cursor = new System.Windows.Input.Cursor(stream);
						stream.Close();
						eyeDropperCursor = (cursor);
					}
				}
			}

			private void Subscribe() {
				this.owner.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnMouseMove);
				this.owner.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseLeftButtonDown);
			}

			private void Unsubscribe() {
				this.owner.MouseMove -= new System.Windows.Input.MouseEventHandler(this.OnMouseMove);
				this.owner.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.OnMouseLeftButtonDown);
			}

			/// <summary>
			/// Any left click ends the session, whether it lands inside the view or not. The color
			/// is replaced only when the click hits a point that yields a sample. Setting IsChecked
			/// to false does not raise Checked, so no new session begins.
			/// </summary>
			private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
				System.Nullable<Microsoft.Xna.Framework.Graphics.Color> selectedColor = this.SampleColor(args);
				if (selectedColor.HasValue) {
					this.owner.SelectedColor = selectedColor.Value;
				}
				this.Unsubscribe();
				this.owner.ReleaseMouseCapture();
				this.owner.Cursor = null;
				this.owner.eyeDropperToggle.IsChecked = new System.Nullable<bool>(false);
			}

			private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args) {
				this.UpdateCursor(args);
			}

			/// <summary>
			/// Shows the eye-dropper cursor where a sample exists and the No cursor elsewhere.
			/// </summary>
			private void UpdateCursor(System.Windows.Input.MouseEventArgs args) {
				System.Nullable<Microsoft.Xna.Framework.Graphics.Color> color = this.SampleColor(args);
				this.owner.Cursor = color.HasValue ? eyeDropperCursor : System.Windows.Input.Cursors.No;
			}

			/// <summary>
			/// Maps the pointer, taken relative to the view, onto scene.giq's grid by scaling each
			/// axis and flooring. For example, with a view 400x300, giq 800x600 and the pointer at
			/// (100.5, 50): x = floor(100.5*800/400) = 201 and y = floor(50*600/300) = 100, and avs
			/// is asked for that position. Points outside the view rectangle, whose size is
			/// floored, return null.
			/// </summary>
			private System.Nullable<Microsoft.Xna.Framework.Graphics.Color> SampleColor(System.Windows.Input.MouseEventArgs args) {
				System.Windows.Point point = ((args != null) ? args.GetPosition(this.view) : System.Windows.Input.Mouse.GetPosition(this.view));
				System.Windows.Rect bounds = new System.Windows.Rect(0, 0, Math.Floor(this.view.ActualWidth), Math.Floor(this.view.ActualHeight));
				if (bounds.Contains(point)) {
					double x = Math.Floor((point.X * ((double)(this.scene.giq.Width))) / (this.view.ActualWidth));
					double y = Math.Floor((point.Y * ((double)(this.scene.giq.Height))) / (this.view.ActualHeight));
					Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(((float)(x)), ((float)(y)));
					return this.scene.avs(position);
				}
				return ((System.Nullable<Microsoft.Xna.Framework.Graphics.Color>)(null));
			}
		}

		/// <summary>
		/// Carries the view and scene that EyeDropperRequested handlers supply; both start null.
		/// </summary>
		public sealed class EyeDropperEventArgs : System.EventArgs {
    		private System.Windows.FrameworkElement view;

			private Scene3D scene;

			public System.Windows.FrameworkElement GetView() {
				return this.view;
			}

			public void SetView(System.Windows.FrameworkElement sceneView) {
				this.view = sceneView;
			}

			public Scene3D Scene {
				get {
					return this.scene;
				}
				set {
					this.scene = value;
				}
			}
		}
		#endregion
	}
}
