/*
 * Edits one ink DrawingAttributes object through a color chooser, an intensity slider, an alpha
 * slider, tip-style and option toggles, width step buttons and R, G and B text boxes. The stored
 * color is split into a hue whose largest scRGB channel is 1, shown in the chooser, and a scale
 * factor, shown on the intensity slider; the handlers multiply them back together and apply the
 * alpha slider. UpdateColorControls pushes the brush into the controls with the updating flag set,
 * so the change handlers ignore their own echoes. UpdateSelectedDrawingAttributes then refreshes
 * the slider gradients, the width and RGB text and the preview strokes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace InkColorPicker
{
    /// <summary>
    /// Interaction logic for MotionTransferConfigWindow.xaml
    /// </summary>
    public sealed partial class MotionTransferConfigWindow : Window
    {
        /// <summary>
        /// The brush being edited. Preview strokes receive this same object, GetDrawingAttributes
        /// returns it, and SetDrawingAttributes swaps in the caller's object, so edits change that
        /// object directly.
        /// </summary>
        DrawingAttributes whiteBrush;
        /// <summary>
        /// True only while UpdateColorControls writes brush values into the controls. Most handlers
        /// return early on it, so those writes are not read back into a color rebuilt from
        /// half-updated controls.
        /// </summary>
        bool updating;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Created before any handler is attached, so UpdateColorControls below has a brush to
            // read.
            whiteBrush = new DrawingAttributes();
            whiteBrush.Width = 15;

            // Controls are filled before the handlers are wired, so the slider and check-box
            // values set here start no color rebuild.
            UpdateColorControls();
            UpdateSelectedDrawingAttributes();

            this.colorChooser.ColorChanged += (o, args) =>
                {
                    if (updating) return;

                    // The chooser's own alpha is dropped; the alpha comes from the alpha slider.
                    // For example, chooser (1, 0.5, 0) at intensity 0.4 gives brush channels (0.4,
                    // 0.2, 0).
                    float alpha = (float)this.whiteAlphaSlider.Value;
                    float v = (float)this.whiteIntensitySlider.Value;

                    Color c = args.Color;

                    c.ScR *= v;
                    c.ScG *= v;
                    c.ScB *= v;

                    this.whiteBrush.Color = Color.FromScRgb(
                        alpha,
                        c.ScR,
                        c.ScG,
                        c.ScB);

                    UpdateSelectedDrawingAttributes();
                };

            this.whiteIntensitySlider.ValueChanged += (o, args) =>
                {
                    if (updating) return;

                    // Same composition as the chooser handler, with the new intensity taken from
                    // the event and the hue read from the chooser.
                    Color c = this.colorChooser.SelectedColor;
                    float v = (float)args.NewValue;
                    float alpha = (float)this.whiteAlphaSlider.Value;
                    float r = v * c.ScR;
                    float g = v * c.ScG;
                    float b = v * c.ScB;

                    this.whiteBrush.Color = Color.FromScRgb(alpha, r, g, b);

                    UpdateSelectedDrawingAttributes();
                };

            this.whiteAlphaSlider.ValueChanged += this.OnAlphaSliderValueChanged;

            // Only Checked is handled; unchecking one radio button leaves the tip as set by the
            // other.
            this.roundStyle.Checked += this.OnTipStyleChecked;
            this.squareStyle.Checked += this.OnTipStyleChecked;

            // Click rather than Checked, so both checking and unchecking reach the brush.
            this.ignorePressure.Click += this.OnOptionsChecked;
            this.fitToCurve.Click += this.OnOptionsChecked;

            this.decrementBrushSizeButton.Click += (o, args) =>
                {
                    // Widths at or below about 0.1 are not reduced, so the width stays positive.
                    // The height follows the width through the saved ratio: width 0.5 with height
                    // 1 (ratio 2) becomes 0.4 by 0.8.
                    if (updating || this.whiteBrush.Width < 0.1001) return;

                    double ratio = this.whiteBrush.Height / this.whiteBrush.Width;

                    if (this.whiteBrush.Width < 1.001)
                    {
                        // small, step by .1f
                        this.whiteBrush.Width -= 0.1;
                        // Height is scaled with width, so the tip keeps its
                        // proportions.
                        this.whiteBrush.Height = this.whiteBrush.Width * ratio;
                    }
                    else
                    {
                        // The small tolerance makes a width that is exactly 10, or off by
                        // rounding, step down by 0.5 (10 to 9.5), just as 1 steps to 0.9 above.
                        if (this.whiteBrush.Width < 10.001)
                        {
                            // width is small.  step by a smaller factor
                            this.whiteBrush.Width -= 0.5;
                            this.whiteBrush.Height = this.whiteBrush.Width * ratio;
                        }
                        else
                        {
                            // width is big.  step by bigger factor.
                            this.whiteBrush.Width -= 1;
                            this.whiteBrush.Height = this.whiteBrush.Width * ratio;
                        }
                    }

                    // update the preview
                    this.UpdateSelectedDrawingAttributes();
                };

            // Height grows by the same amount as the width rather than by the ratio, and there is
            // no upper bound. Because the comparisons are strict, width 1 steps to 1.5 and width
            // 10 steps to 11.
            this.incrementBrushSizeButton.Click += (o, args) =>
                {
                    if (updating) return;

                    if (this.whiteBrush.Width < 1)
                    {
                        // small, step by .1f
                        this.whiteBrush.Width += 0.1;
                        this.whiteBrush.Height += 0.1;
                    }
                    else
                    {
                        if (this.whiteBrush.Width < 10)
                        {
                            // width is small.  step by a smaller factor
                            this.whiteBrush.Width += 0.5;
                            this.whiteBrush.Height += 0.5;
                        }
                        else
                        {
                            // width is big.  step by bigger factor.
                            this.whiteBrush.Width += 1;
                            this.whiteBrush.Height += 1;
                        }
                    }

                    // update the preview
                    this.UpdateSelectedDrawingAttributes();
                };

            this.okButton.Click += this.OnOkClicked;
            this.cancelButton.Click += this.OnCancelClicked;
        }


        /// <summary>
        /// Returns the live object that the window keeps editing, not a copy.
        /// </summary>
        public DrawingAttributes GetDrawingAttributes()
        {
            return this.whiteBrush;
        }


        /// <summary>
        /// The controls and the preview are rebuilt from the new object. Later edits write into the
        /// object passed here.
        /// </summary>
        public void SetDrawingAttributes(DrawingAttributes drawingAttributes)
        {
            this.whiteBrush = drawingAttributes;

            this.UpdateColorControls();
            this.UpdateSelectedDrawingAttributes();
        }

        /// <summary>
        /// Only the 8-bit R, G and B are passed to the XNA color; the brush's alpha is not carried
        /// over.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Color GetXNAColor()
        {
            var c = whiteBrush.Color;
            return new Microsoft.Xna.Framework.Graphics.Color(c.R, c.G, c.B);
        }
        public void SetXNAColor(Microsoft.Xna.Framework.Graphics.Color c)
        {
            // FromRgb makes the color fully opaque, so any alpha set by the slider is replaced.
            whiteBrush.Color = System.Windows.Media.Color.FromRgb(c.R, c.G, c.B);
            UpdateColorControls();
            UpdateSelectedDrawingAttributes();
        }
        private void UpdateColorControls()
        {
            updating = true;
            try
            {
                Color c = whiteBrush.Color;

                // Work out the intensity of the color chosen, by getting the max R,G, and B.
                float maxComponent = Math.Max(Math.Max(c.ScR, c.ScG), c.ScB);
                float v = maxComponent;

                // Some colors (like alpha) may not have any RGB so it would cause a divide by zero
                // so instead treat as if white, since no effect on the overall intensity would be seen
                if (v < 0.001F)
                {
                    // For black, the hue becomes white and the intensity stays near 0, so
                    // recombining them still gives black.
                    c = Color.FromScRgb(1, 1, 1, 1);
                }
                else
                {
                    c = Color.FromScRgb(1, (c.ScR / v), (c.ScG / v), (c.ScB / v));
                }

                colorChooser.SelectedColor = c;
                whiteIntensitySlider.Value = v;

                // A highlighter shows a fixed 0.5 alpha and the slider is locked; the brush's own
                // stored alpha is not changed here.
                if (this.whiteBrush.IsHighlighter)
                {
                    this.whiteAlphaSlider.Value = 0.5;
                    this.whiteAlphaSlider.IsEnabled = false;
                }
                else
                {
                    this.whiteAlphaSlider.Value = whiteBrush.Color.ScA;
                }

                this.roundStyle.IsChecked = this.whiteBrush.StylusTip == StylusTip.Ellipse;
                this.squareStyle.IsChecked = this.whiteBrush.StylusTip == StylusTip.Rectangle;

                this.ignorePressure.IsChecked = this.whiteBrush.IgnorePressure;
                this.fitToCurve.IsChecked = this.whiteBrush.FitToCurve;

                // Writing the text boxes while updating is set keeps TextField_TextChanged from
                // parsing them back.
                this.UpdateSwatches(whiteBrush.Color);
            }
            finally
            {
                updating = false;
            }
        }


        private void UpdateSelectedDrawingAttributes()
        {
            // The sliders are assumed to sit directly inside Borders whose backgrounds are
            // LinearGradientBrushes with at least two stops. Stop 1 of the intensity track shows
            // the full-strength hue.
            Border b = this.whiteIntensitySlider.Parent as Border;
            LinearGradientBrush intensityBrush = b.Background as LinearGradientBrush;

            intensityBrush.GradientStops[1].Color = colorChooser.SelectedColor;

            Color c = whiteBrush.Color;

            // The alpha track runs from the current color fully transparent to the same color
            // fully opaque.
            Color min = Color.FromScRgb(0.0f, c.ScR, c.ScG, c.ScB);      // alpha = 0 
            Color max = Color.FromScRgb(1.0f, c.ScR, c.ScG, c.ScB);      // alpha = 1

            Border pb = this.whiteAlphaSlider.Parent as Border;
            LinearGradientBrush alphaBrush = pb.Background as LinearGradientBrush;

            alphaBrush.GradientStops[0].Color = min;                    // alpha = 0
            alphaBrush.GradientStops[1].Color = max;                    // alpha = 1

            // Rounding to two decimals keeps repeated 0.1 steps from piling up binary error, for
            // example 0.30000000000000004 becomes 0.3 before it is shown.
            this.whiteBrush.Width = Math.Round(this.whiteBrush.Width, 2);

            this.widthTextBox.Text = this.whiteBrush.Width.ToString();


            this.UpdateSwatches(c);

            // Each preview stroke is given the shared brush object itself.
            foreach (Stroke stroke in this.inkPresenter.Strokes)
            {
                stroke.DrawingAttributes = whiteBrush;
            }
        }

        private void UpdateSwatches(Color color)
        {
            // Writing only changed text stops the TextChanged loop. A typed value is parsed,
            // rebuilt and written back unchanged, so no further event fires.
            if (this.redTextBox.Text != color.R.ToString())
            {
                this.redTextBox.Text = color.R.ToString();
            }
            if (this.greenTextBox.Text != color.G.ToString())
            {
                this.greenTextBox.Text = color.G.ToString();
            }
            if (this.blueTextBox.Text != color.B.ToString())
            {
                this.blueTextBox.Text = color.B.ToString();
            }
        }

        /// <summary>
        /// Keeps the brush's scRGB channels and replaces only the alpha with the slider value.
        /// </summary>
        private void OnAlphaSliderValueChanged(object o, RoutedPropertyChangedEventArgs<double> args)
        {
            if (updating) return;

            Color c = whiteBrush.Color;
            float value = (float)args.NewValue;

            whiteBrush.Color = Color.FromScRgb(value, c.ScR, c.ScG, c.ScB);

            UpdateSelectedDrawingAttributes();
        }


        private void OnTipStyleChecked(object sender, RoutedEventArgs e)
        {
            if (this.updating)
            {
                return;
            }

            object o = sender;
            if (o == this.roundStyle)
            {
                this.whiteBrush.StylusTip = StylusTip.Ellipse;
            }
            if (o == this.squareStyle)
            {
                this.whiteBrush.StylusTip = StylusTip.Rectangle;
            }
        }


        /// <summary>
        /// IsChecked can be null on a three-state box; comparing with true treats null as off.
        /// </summary>
        private void OnOptionsChecked(object sender, RoutedEventArgs e)
        {
            if (this.updating)
            {
                return;
            }

            if (sender == this.ignorePressure)
            {
                this.whiteBrush.IgnorePressure = ignorePressure.IsChecked == true;
            }
            if (sender == this.fitToCurve)
            {
                this.whiteBrush.FitToCurve = fitToCurve.IsChecked == true;
            }

            this.UpdateSelectedDrawingAttributes();
        }


        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and becomes its return
            // value.
            this.DialogResult = true;
        }


        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Byte arithmetic in IncrementValue wraps, so red 255 steps to 0. UpdateColorControls then
        /// recomputes the hue and intensity from the new color.
        /// </summary>
        private void IncrementSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.R = IncrementValue(newColor.R);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();
        }

        private void DecrementSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.R = DecrementValue(newColor.R);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();

        }
        private void incrementGSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.G = IncrementValue(newColor.G);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();
        }

        private void DecrementGSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.G = DecrementValue(newColor.G);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();

        }

        private void incrementBSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.B = IncrementValue(newColor.B);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();
        }

        private void decrementBSwatch(object sender, RoutedEventArgs e)
        {
            Color newColor = this.whiteBrush.Color;
            newColor.B = DecrementValue(newColor.B);
            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();

        }

        /// <summary>
        /// Any of the three boxes triggers a parse of all three. A box that cannot be parsed keeps
        /// that channel's current value.
        /// </summary>
        private void TextField_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updating) return;

            Color newColor = this.whiteBrush.Color;

            newColor.R = ParseEditText(newColor.R, this.redTextBox.Text);
            newColor.G = ParseEditText(newColor.G, this.greenTextBox.Text);
            newColor.B = ParseEditText(newColor.B, this.blueTextBox.Text);

            this.whiteBrush.Color = newColor;

            UpdateColorControls();
            UpdateSelectedDrawingAttributes();

        }

        /// <summary>
        /// Returns current for null, empty or unparseable text. byte.Parse throws for non-numeric
        /// text or values outside 0 to 255, so "300" or "-1" keep the old channel.
        /// </summary>
        private byte ParseEditText(byte current, string text)
        {
            if (text == null)
            {
                return current;
            }

            text.Trim();

            if (text.Length == 0)
            {
                return current;
            }

            try
            {
                byte parsed = byte.Parse(text);
                return parsed;
            }
            catch
            {
                return current;
            }
        }

        private byte IncrementValue(byte value)
        {
            value++;
            return value;
        }


        /// <summary>
        /// An unchecked byte decrement wraps, so 0 becomes 255.
        /// </summary>
        private byte DecrementValue(byte value)
        {
            value--;
            return value;
        }
    }
}
