using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using evveTix.EulerAngles;

namespace App.Views;

public sealed class OrientationEditor : UserControl, IComponentConnector
{
    private EulerAngles123 internalValue;

    internal TextBlock labelOrientRx;

    internal TextBlock labelOrientRy;

    internal TextBlock labelOrientRz;

    private bool _contentLoaded;

    public OrientationEditor()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty CharacterOrientationProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194527814), typeof(EulerAngles123), typeof(OrientationEditor), new FrameworkPropertyMetadata(new EulerAngles123(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public EulerAngles123 CharacterOrientation
    {
        get
        {
            return (EulerAngles123)GetValue(CharacterOrientationProperty);
        }
        set
        {
            SetValue(CharacterOrientationProperty, value);
        }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == CharacterOrientationProperty)
        {
            var newValue = (EulerAngles123)e.NewValue;
            internalValue = newValue;
            int num = (int)Math.Round(internalValue.RXDegrees);
            int num2 = (int)Math.Round(internalValue.RYDegrees);
            int num3 = (int)Math.Round(internalValue.RZDegrees);
            labelOrientRx.Text = num.ToString();
            labelOrientRy.Text = num2.ToString();
            labelOrientRz.Text = num3.ToString();
        }
    }

    private void NormalizeInternalValue()
    {
        internalValue.RX = NormalizeSingle(internalValue.RX);
        internalValue.RY = NormalizeSingle(internalValue.RY);
        internalValue.RZ = NormalizeSingle(internalValue.RZ);
    }

    private static float NormalizeSingle(float a)
    {
        float num = 1.5707964f * (float)Math.Round(a / 1.5707964f);
        if (!(num < -1.5707964f - VectorAngles.FlipTolerance))
        {
            if (!(num > Math.PI + VectorAngles.FlipTolerance))
            {
                return num;
            }

            return -1.5707964f;
        }

        return (float)Math.PI;
    }

    private void X_Plus(object sender, RoutedEventArgs e)
    {
        internalValue.RX += 1.5707964f;
        NormalizeInternalValue();
        CharacterOrientation = internalValue;
    }

    private void X_Sub(object sender, RoutedEventArgs e)
    {
        internalValue.RX -= 1.5707964f;
        NormalizeInternalValue();
        CharacterOrientation = internalValue;
    }

    private void Y_Plus(object sender, RoutedEventArgs e)
    {
        internalValue.RY += 1.5707964f;
        NormalizeInternalValue();
        CharacterOrientation = internalValue;
    }

    private void Y_Sub(object sender, RoutedEventArgs e)
    {
        internalValue.RY -= 1.5707964f;
        NormalizeInternalValue();
        CharacterOrientation = internalValue;
    }

    private void Z_Plus(object sender, RoutedEventArgs e)
    {
        internalValue.RZ += 1.5707964f;
        NormalizeInternalValue();
        CharacterOrientation = internalValue;
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (!_contentLoaded)
        {
            _contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-194527803), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                labelOrientRx = (TextBlock)target;
                break;
            case 2:
                ((Button)target).Click += X_Plus;
                break;
            case 3:
                ((Button)target).Click += X_Sub;
                break;
            case 4:
                labelOrientRy = (TextBlock)target;
                break;
            case 5:
                ((Button)target).Click += Y_Plus;
                break;
            case 6:
                ((Button)target).Click += Y_Sub;
                break;
            case 7:
                labelOrientRz = (TextBlock)target;
                break;
            case 8:
                ((Button)target).Click += Z_Plus;
                break;
            case 9:
                ((Button)target).Click += delegate
                {
                    internalValue.RZ -= 1.5707964f;
                    NormalizeInternalValue();
                    CharacterOrientation = internalValue;
                };
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }
}
