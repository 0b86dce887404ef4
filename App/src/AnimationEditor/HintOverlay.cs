/*
 * Hosts a hint button whose content, position and width come from three dependency properties. A
 * click opens a popup through HintPopup.naq(this) and keeps it in the popup field, and a later
 * press on the button while that popup is still the one HintPopup.nao() returns closes it instead.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using evveTix.Hint;

namespace AnimationEditor;

public sealed class HintOverlay : UserControl, IComponentConnector
{
	private bool contentLoaded;
	private HintPopup popup;
	/// <summary>
	/// Registered without metadata, so Hint starts null, HintPosition starts at its enum's zero
	/// value and HintWidth starts at 0.
	/// </summary>
	public static readonly DependencyProperty HintProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718377162), typeof(UIElement), typeof(HintOverlay));
	public static readonly DependencyProperty HintPositionProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718377173), typeof(HintPosition), typeof(HintOverlay));
	public static readonly DependencyProperty HintWidthProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718377256), typeof(int), typeof(HintOverlay));

	public UIElement Hint
	{
		get
		{
			return (UIElement)GetValue(HintProperty);
		}
		set
		{
			SetValue(HintProperty, value);
		}
	}

	public HintPosition HintPosition
	{
		get
		{
			return (HintPosition)GetValue(HintPositionProperty);
		}
		set
		{
			SetValue(HintPositionProperty, value);
		}
	}

	public int HintWidth
	{
		get
		{
			return (int)GetValue(HintWidthProperty);
		}
		set
		{
			SetValue(HintWidthProperty, value);
		}
	}

	private void OnHintButtonClick(object sender, RoutedEventArgs e)
	{
		popup = HintPopup.naq(this);
	}

	private void OnHintButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		// The popup closes only when the stored reference is the non-null result of nao(). Marking
		// the press handled keeps later handlers that skip handled events from acting on it.
		if (popup == HintPopup.nao() && HintPopup.nao() is not null)
		{
			popup.Close();
			popup = null;
			e.Handled = true;
		}
	}

	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		Application.LoadComponent(this, new Uri(ResourceStrings4.GetString(1718377272), UriKind.Relative));
	}

	[DebuggerNonUserCode]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 1)
		{
			((Button)target).Click += OnHintButtonClick;
			((Button)target).PreviewMouseDown += OnHintButtonPreviewMouseDown;
			return;
		}
		contentLoaded = true;
	}
}
