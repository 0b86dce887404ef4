/*
 * A clickable colour swatch that reports clicks by position rather than by colour.
 * InitializeComponent loads the markup once, Connect wires the button's click, and the click
 * handler reads the DataContext as an int and raises SwatchClicked with that index. Fill holds the
 * brush to display and defaults to silver.
 */
namespace ActorSetupWizard
{
    using cytaRia;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;

    public sealed class ColorSwatch : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// As a dependency property, Fill can be set by binding, style or markup; a swatch that
        /// never sets it shows silver.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721252266), typeof(Brush), typeof(ColorSwatch), new PropertyMetadata(System.Windows.Media.Brushes.Silver));

        private bool _contentLoaded;

        /// <summary>
        /// Clearing the fixed design size outside the designer lets the swatch size to its layout.
        /// </summary>
        public ColorSwatch()
        {
            this.InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // NaN is WPF's Auto size, so the parent's layout decides the width and height.
                this.Width = double.NaN;
                this.Height = double.NaN;
            }
        }

        /// <summary>
        /// The event carries the swatch's index, not its colour.
        /// </summary>
        private void SwatchButton_Click(object sender, RoutedEventArgs e)
        {
            DelegateHelper.RaiseEvent<ColorSwatchHost.SwatchEventArgs>(this, this.SwatchClicked, new ColorSwatchHost.SwatchEventArgs(this.GetSwatchIndex()));
        }

        /// <summary>
        /// The DataContext must be a boxed int; any other value throws an invalid cast.
        /// </summary>
        public int GetSwatchIndex()
        {
            // A null DataContext also throws, because unboxing null to int fails.
            return (int)base.DataContext;
        }

        public event EventHandler<ColorSwatchHost.SwatchEventArgs> SwatchClicked;

        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceStrings4.GetString(-1721252263), UriKind.Relative);
                System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Only the button with connection id 1 is wired to the click handler; any other id
            // just marks the content as loaded.
            if (connectionId == 1)
            {
                ((Button)target).Click += new RoutedEventHandler(this.SwatchButton_Click);
            }
            else
            {
                this._contentLoaded = true;
            }
        }

        public Brush Fill
        {
            set
            {
                this.SetValue(FillProperty, value);
            }
            get
            {
                return (Brush)this.GetValue(FillProperty);
            }
        }
    }
}
