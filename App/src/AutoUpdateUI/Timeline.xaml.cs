using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AutoUpdateUI
{
    public sealed class Timeline : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
	    public Timeline()
	    {
	        this.InitializeComponent();
	    }

		private bool contentLoaded;

		#region Dependency Properties

	    public static readonly System.Windows.DependencyProperty TimelineClipBrushProperty = System.Windows.DependencyProperty.Register(ResourceStrings4.GetString(-1817393176), typeof(Brush), typeof(Timeline), new PropertyMetadata(Brushes.Silver));

		public Brush TimelineClipBrush
		{
			get { return (Brush)GetValue(TimelineClipBrushProperty); }
			set { SetValue(TimelineClipBrushProperty, value); }
		}
		#endregion

		#region InitializeComponent

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
				return;

			contentLoaded = true;
			System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-1817380036), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			this.contentLoaded = true;
		}
		#endregion
	}

}
