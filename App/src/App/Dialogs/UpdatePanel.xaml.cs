/*
 * A user control that loads its markup from a relative resource path at most once and wires up no
 * named elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App.Dialogs {
	public sealed class UpdatePanel : UserControl, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Once true, InitializeComponent returns early, so the markup is not loaded into the
		/// control twice.
		/// </summary>
		private bool contentLoaded;

		[System.Diagnostics.DebuggerNonUserCode()]
		public void InitializeComponent() {
			if (contentLoaded) { return; }
			contentLoaded = true;
			System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-1649359201), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		[System.Diagnostics.DebuggerNonUserCode()]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			// There are no elements to wire here; any connection only sets the flag.
			contentLoaded = true;
		}
	}
}
