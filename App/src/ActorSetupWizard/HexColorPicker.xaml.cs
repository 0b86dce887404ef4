namespace ActorSetupWizard {
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Documents;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using Size = System.Windows.Size;

    /// <summary>
    /// HexColorPicker
    /// </summary>
    public sealed class HexColorPicker : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private Color color;

        private EventHandler<ColorChangedArgs> colorChanged;

        private HexCell centerCell;
        
        
        #line 18 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\HueColorPicker.xaml"
        internal System.Windows.Controls.Canvas gridCanvas;

        #line default
        #line hidden

        private bool contentLoaded;


        /// <summary>
        /// Initializes a new instance of the <see cref="HexColorPicker" /> class.
        /// </summary>
        public HexColorPicker() {
            this.InitializeComponent();

            this.BuildGrid();
        }

        public Color GetColor() {
            return this.color;
        }
        public void SetColor(Color value) {
            this.color = value;
        }

        public void AddColorChanged(EventHandler<ColorChangedArgs> value) {
            EventHandler<ColorChangedArgs> handler2;
            EventHandler<ColorChangedArgs> current = this.colorChanged;
            do {
                handler2 = current;
                EventHandler<ColorChangedArgs> combined = (EventHandler<ColorChangedArgs>)Delegate.Combine(handler2, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<ColorChangedArgs>>(ref this.colorChanged, combined, handler2);
            } while (current != handler2);
        }
        public void RemoveColorChanged(EventHandler<ColorChangedArgs> value) {
            EventHandler<ColorChangedArgs> handler2;
            EventHandler<ColorChangedArgs> current = this.colorChanged;
            do {
                handler2 = current;
                EventHandler<ColorChangedArgs> removed = (EventHandler<ColorChangedArgs>)Delegate.Remove(handler2, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<ColorChangedArgs>>(ref this.colorChanged, removed, handler2);
            } while (current != handler2);
        }
        private void BuildGrid() {
            this.centerCell = new HexCell(this.FindResource(ResourceStrings4.GetString(-1721252841)) as Style);
            Canvas.SetLeft(this.centerCell, this.gridCanvas.Width / 2);
            Canvas.SetTop(this.centerCell, this.gridCanvas.Height / 2);
            this.gridCanvas.Children.Add(this.centerCell);
            this.centerCell.Click += new RoutedEventHandler(this.OnCellClick);

            AddNeighbors(this.centerCell, 1);
            this.ColorizeGrid();
        }
        private void AddNeighbors(HexCell cell, int depth) {
            if (depth > 6) return;
            for (var j = 0; j < 6;j++) {
                if (cell.GetNeighbors()[j] == null) {
                    var p = new HexCell(this.FindResource(ResourceStrings4.GetString(-1721252841)) as Style);
                    var x = Canvas.GetLeft(cell) + HexCell.Spacing * Math.Cos(j * Math.PI / 3);
                    var y = Canvas.GetTop(cell) + HexCell.Spacing * Math.Sin(j * Math.PI / 3);
                    Canvas.SetLeft(p, x);
                    Canvas.SetTop(p, y);
                    this.gridCanvas.Children.Add(p);
                    cell.GetNeighbors()[j] = p;
                    p.Click += new RoutedEventHandler(this.OnCellClick);
                }
            }

            for (var i = 0; i < 6; i++) {
                var e = cell.GetNeighbors()[i];
                if (e != null) {
                    var ig = (i + 3) % 6;
                    e.GetNeighbors()[ig] = cell;
                    var j = (i + 1) % 6;
                    var i2 = (i + 2) % 6;
                    var i4 = (i + 5) % 6;
                    var i5 = (i + 4) % 6;

                    e.GetNeighbors()[i2] = cell.GetNeighbors()[j];
                    e.GetNeighbors()[i5] = cell.GetNeighbors()[i4];
                }
            }

            for (var i = 0; i < 6; i++) {
                this.AddNeighbors(cell.GetNeighbors()[i], depth + 1);
            }
        }

        private void ColorizeGrid() {
            this.centerCell.SetColor(Color.FromScRgb(1, 1, 1, 1));

            this.SpreadColor(this.centerCell);
            foreach (HexCell item in this.gridCanvas.Children) {
                item.IsColored = false;
            }
        }
        private void SpreadColor(HexCell cell) {
            var ad = 3 / 18.0f;
            var bd = 0.99f;
            var cn = new List<HexCell>(6);
            for (var i = 0; i < 6; i++) {
                var b = cell.GetNeighbors()[i];
                if (b != null) {
                    if (!b.IsColored) {
                        var c = cell.GetColor();
                        switch (i) {
                            case 0:
                                if (c.ScG < bd && c.ScB < bd) {
                                    c.ScG = Math.Min(Math.Max(0.0f, c.ScG + ad), 1.0f);
                                    c.ScB = Math.Min(Math.Max(0, c.ScB + ad), 1.0f);
                                } else {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR - ad), 1.0f);
                                }

                                break;
                            case 1:
                                if (c.ScB < bd) {
                                    c.ScB = Math.Min(Math.Max(0, c.ScB + ad), 1.0f);
                                } else {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR - ad), 1.0f);
                                    c.ScG = Math.Min(Math.Max(0, c.ScG - ad), 1.0f);
                                }

                                break;
                            case 2:
                                if (c.ScR < bd && c.ScB < bd) {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR + ad), 1.0f);
                                    c.ScB = Math.Min(Math.Max(0, c.ScB + ad), 1.0f);
                                } else {
                                    c.ScG = Math.Min(Math.Max(0, c.ScG - ad), 1.0f);
                                }

                                break;
                            case 3:
                                if (c.ScR < bd) {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR + ad), 1.0f);
                                } else {
                                    c.ScG = Math.Min(Math.Max(0, c.ScG - ad), 1.0f);
                                    c.ScB = Math.Min(Math.Max(0, c.ScB - ad), 1.0f);
                                }

                                break;
                            case 4:
                                if (c.ScR < bd && c.ScG < bd) {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR + ad), 1.0f);
                                    c.ScG = Math.Min(Math.Max(0, c.ScG + ad), 1.0f);
                                } else {
                                    c.ScB = Math.Min(Math.Max(0, c.ScB - ad), 1.0f);
                                }

                                break;
                            case 5:
                                if (c.ScG < bd) {
                                    c.ScG = Math.Min(Math.Max(0, c.ScG + ad), 1.0f);
                                } else {
                                    c.ScR = Math.Min(Math.Max(0, c.ScR - ad), 1.0f);
                                    c.ScB = Math.Min(Math.Max(0, c.ScB - ad), 1.0f);
                                }

                                break;
                        }

                        b.SetColor(c);
                        b.IsColored = true;
                        cn.Add(b);
                    }
                }
            }

            cell.IsColored = true;
            foreach (var item in cn) {
                this.SpreadColor(item);
            }
        }

        private void OnCellClick(object sender, RoutedEventArgs e) {
            var item = sender as HexCell;
            this.color = item.GetColor();
            this.RaiseColorChanged();
        }

        private void RaiseColorChanged() {
            if (this.colorChanged != null) {
                this.colorChanged.Invoke(this, new ColorChangedArgs(this.color));
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(-1721252824), System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\VisualStudio\Windows\Windows\Output\HueColorPicker.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1) {
                this.gridCanvas = ((System.Windows.Controls.Canvas)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
