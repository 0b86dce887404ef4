/*
 * Declares a user control whose layout is loaded from a XAML resource by InitializeComponent and
 * whose only state of its own is a clip brush that defaults to silver. Connect wires no named
 * elements and only marks the content as loaded.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Ui
{
	public sealed class TimelineClipControl : UserControl, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Registered without a change callback, so assigning a brush stores the value and runs no
		/// code in this class.
		/// </summary>
		public static readonly DependencyProperty TimelineClipBrushProperty = DependencyProperty.Register("TimelineClipBrush", typeof(Brush), typeof(TimelineClipControl), new PropertyMetadata(Brushes.Silver));

		public Brush TimelineClipBrush
		{
			get { return (Brush)GetValue(TimelineClipBrushProperty); }
			set { SetValue(TimelineClipBrushProperty, value); }
		}

		bool _contentLoaded;

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
				return;
			_contentLoaded = true;
			var uri = new Uri(LookupStrings.fys(-1053662212), UriKind.Relative);
			System.Windows.Application.LoadComponent(this, uri);
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes"), SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated Code")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}
	}
}
