using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Views {
    public sealed partial class ColorHexPicker : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private System.Windows.Media.Color selectedColor;
        private System.EventHandler<ColorChangedEventArgs> colorChanged = null;
        private HexagonButton centerHexagon = null;

        public ColorHexPicker() {
            InitializeComponent();
            BuildHexagons();
        }

        public System.Windows.Media.Color GetSelectedColor() {
            ColorHexPicker picker;
            {
                picker = this;
            }

            return picker.selectedColor;
        }

        public void SetSelectedColor(System.Windows.Media.Color color) {
            selectedColor = color;
        }

        public void AddColorChanged(System.EventHandler<ColorChangedEventArgs> handler) {
            System.EventHandler<ColorChangedEventArgs> expected;
            System.EventHandler<ColorChangedEventArgs> current = colorChanged;
            do {
                expected = current;
                current = System.Threading.Interlocked.CompareExchange(ref colorChanged, ((System.EventHandler<ColorChangedEventArgs>)System.Delegate.Combine(expected, handler)), expected);
            } while ((object)current != (object)expected);
        }

        public void RemoveColorChanged(System.EventHandler<ColorChangedEventArgs> handler) {
            System.EventHandler<ColorChangedEventArgs> expected;
            System.EventHandler<ColorChangedEventArgs> current = colorChanged;
            do {
                expected = current;
                current = System.Threading.Interlocked.CompareExchange(ref colorChanged, ((System.EventHandler<ColorChangedEventArgs>)System.Delegate.Remove(expected, handler)), expected);
            } while ((object)current != (object)expected);
        }

        void BuildHexagons() {
            centerHexagon = new HexagonButton(this.FindResource(ResourceStrings4.GetString(-194528225)) as System.Windows.Style);
            System.Windows.Controls.Canvas.SetLeft(centerHexagon, hexCanvas.Width / 2.0);
            System.Windows.Controls.Canvas.SetTop(centerHexagon, hexCanvas.Height / 2.0);
            hexCanvas.Children.Add(centerHexagon);
            centerHexagon.Click += new RoutedEventHandler(OnHexagonClick);
            BuildNeighbors(centerHexagon, 1);
            ColorizeHexagons();
        }

        void BuildNeighbors(HexagonButton hexagon, int depth) {
            if (depth > 6)
                return;
            int index;
            for (var side = 0; side < 6; side++) {
                if ((object)hexagon.GetNeighbors()[side] != null)
                    ;
                else {
                    HexagonButton neighbor;
                    neighbor = new HexagonButton(this.FindResource(ResourceStrings4.GetString(-194528225)) as System.Windows.Style);
                    var left = System.Windows.Controls.Canvas.GetLeft(hexagon) + HexagonButton.Spacing * System.Math.Cos(side * System.Math.PI / 3);
                    var top = System.Windows.Controls.Canvas.GetTop(hexagon) + HexagonButton.Spacing * System.Math.Sin(side * System.Math.PI / 3);
                    System.Windows.Controls.Canvas.SetLeft(neighbor, left);
                    System.Windows.Controls.Canvas.SetTop(neighbor, top);
                    hexCanvas.Children.Add(neighbor);
                    hexagon.GetNeighbors()[side] = neighbor;
                    neighbor.Click += new RoutedEventHandler(OnHexagonClick);
                }
            }

            for (index = 0; index < 6; index++) {
                HexagonButton neighbor;
                neighbor = hexagon.GetNeighbors()[index];
                if ((object)neighbor != null) {
                    var opposite = (index + 4 - 1) % 6;
                    neighbor.GetNeighbors()[opposite] = hexagon;
                    var nextSide = (index + 1) % 6;
                    var nextTarget = (index + 2) % 6;
                    var previousSide = (index + 5) % 6;
                    var previousTarget = (index + 4) % 6;
                    neighbor.GetNeighbors()[nextTarget] = hexagon.GetNeighbors()[nextSide];
                    neighbor.GetNeighbors()[previousTarget] = hexagon.GetNeighbors()[previousSide];
                }
            }

            for (index = 0; index < 6; index++) {
                BuildNeighbors(hexagon.GetNeighbors()[index], depth + 1);
            }
        }

        void ColorizeHexagons() {
            centerHexagon.SetColor(Color.FromScRgb(1, 1, 1, 1));
            PropagateColor(centerHexagon);
            foreach (HexagonButton hexagon in hexCanvas.Children) {
                hexagon.Visited = false;
            }
        }

        void PropagateColor(HexagonButton hexagon) {
            const float Step = 1f / 6;
            const float Threshold = 0.99f;
            int side;
            List<HexagonButton> visitedNeighbors = new List<HexagonButton>(6);
            for (side = 0; side < 6; side++) {
                HexagonButton neighbor;
                neighbor = hexagon.GetNeighbors()[side]; if ((object)neighbor != null) {
                    if (!neighbor.Visited) {
                        Color color = hexagon.GetColor();
                        switch (side) {
                            case 0:
                                if (!(color.ScG < Threshold && color.ScB < Threshold)) {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR - Step), 1);
                                }
                                else {
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG + Step), 1);
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB + Step), 1);
                                }

                                break;
                            case 1:
                                if (!(color.ScB < Threshold)) {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR - Step), 1);
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG - Step), 1);
                                }
                                else {
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB + Step), 1);
                                }

                                break;
                            case 2:
                                if (!(color.ScR < Threshold && color.ScB < Threshold)) {
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG - Step), 1);
                                }
                                else {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR + Step), 1);
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB + Step), 1);
                                }

                                break;
                            case 3:
                                if (!(color.ScR < Threshold)) {
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG - Step), 1);
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB - Step), 1);
                                }
                                else {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR + Step), 1);
                                }

                                break;
                            case 4:
                                if (!(color.ScR < Threshold && color.ScG < Threshold)) {
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB - Step), 1);
                                }
                                else {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR + Step), 1);
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG + Step), 1);
                                }

                                break;
                            default:
                                if (!(color.ScG < Threshold)) {
                                    color.ScR = System.Math.Min(System.Math.Max(0, color.ScR - Step), 1);
                                    color.ScB = System.Math.Min(System.Math.Max(0, color.ScB - Step), 1);
                                }
                                else {
                                    color.ScG = System.Math.Min(System.Math.Max(0, color.ScG + Step), 1);
                                }

                                break;
                        }

                        neighbor.SetColor(color);
                        neighbor.Visited = true;
                        visitedNeighbors.Add(neighbor);
                    }
                }
            }

            hexagon.Visited = true;
            foreach (HexagonButton neighbor in visitedNeighbors) {
                PropagateColor(neighbor);
            }
        }

        void OnHexagonClick(object sender, System.Windows.RoutedEventArgs e) {
            HexagonButton hexagon;
            hexagon = sender as HexagonButton; if ((object)hexagon != null) {
                selectedColor = hexagon.GetColor();
                RaiseColorChanged();
            }
        }

        void RaiseColorChanged() {
            ColorHexPicker picker;
            {
                picker = this;
            }

            if (picker.colorChanged == null)
                ;
            else {
                ColorHexPicker source;
                source = this;
                source.colorChanged(this, (ColorChangedEventArgs)(new ColorChangedEventArgs(selectedColor)));
            }
        }
    }
}
