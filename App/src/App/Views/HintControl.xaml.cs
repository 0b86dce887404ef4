/*
 * A user control with dependency properties for hint content, position and width, and a button
 * that opens a HintWindow. A click stores the window returned by HintWindow.mbw(this). On a later
 * press, if that stored window is still the one HintWindow.mbu() returns, it is closed instead, so
 * the button opens and closes the hint in turn.
 */
namespace App.Views;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using evveTix;
using evveTix.Hint;

public sealed class HintControl : UserControl, IComponentConnector {
  /// <summary>
  /// Property names come from StringLookup, so the markup must bind to those exact registered
  /// names.
  /// </summary>
  public static readonly DependencyProperty HintProperty = DependencyProperty.Register(StringLookup.egg(-977146736), typeof (UIElement), typeof (HintControl));
  public static readonly DependencyProperty HintPositionProperty = DependencyProperty.Register(StringLookup.egg(-977146707), typeof (HintPosition), typeof (HintControl));
  public static readonly DependencyProperty HintWidthProperty = DependencyProperty.Register(StringLookup.egg(-977146690), typeof (int), typeof (HintControl));
  private HintWindow hintWindow;
  private bool contentLoaded;

  public UIElement Hint {
    get => (UIElement) this.GetValue(HintControl.HintProperty);
    set => this.SetValue(HintControl.HintProperty, (object) value);
  }

  public HintPosition HintPosition {
    get => (HintPosition) this.GetValue(HintControl.HintPositionProperty);
    set => this.SetValue(HintControl.HintPositionProperty, (object) value);
  }

  public int HintWidth {
    get => (int) this.GetValue(HintControl.HintWidthProperty);
    set => this.SetValue(HintControl.HintWidthProperty, (object) value);
  }

  [DebuggerNonUserCode]
  public void InitializeComponent() {
    if (this.contentLoaded)
      return;
    this.contentLoaded = true;
    Uri uri = new Uri(StringLookup.egg(-977146674), UriKind.Relative);
    Application.LoadComponent((object) this, uri);
  }

  [DebuggerNonUserCode]
  [EditorBrowsable(EditorBrowsableState.Never)]
  void IComponentConnector.Connect(int num, object target) {
    switch (num) {
      case 1:
        ((Button) target).Click += (RoutedEventHandler) ((sender, args) => this.hintWindow = HintWindow.mbw(this));
        ((Button) target).PreviewMouseDown += (MouseButtonEventHandler) ((sender, e) =>
        {
          // Returns when no window is set, or when the stored one is no longer the one
          // HintWindow.mbu() returns, leaving the press for the button's Click.
          if (this.hintWindow != HintWindow.mbu() || HintWindow.mbu() == null)
            return;
          this.hintWindow.Close();
          this.hintWindow = (HintWindow) null;
          // Marking the press handled stops the button from processing it further after the hint
          // closes.
          e.Handled = true;
        });
        break;
      default:
        this.contentLoaded = true;
        break;
    }
  }
}
