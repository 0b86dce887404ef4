namespace App.Ui {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Security.Policy;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using System.Windows.Xps.Serialization;
    using ToolBar = System.Windows.Controls.ToolBar;
    
    
    /// <summary>
    /// Honeycomb of HexButton cells around a centre cell. Clicking any cell makes its colour the
    /// selected colour and raises the colour-changed event.
    /// </summary>
    public sealed class HexColorPalette : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private System.Windows.Media.Color selectedColor;
        
        private System.EventHandler<ColorChangedEventArgs> colorChanged;
        
        private HexButton centerButton;
        
        internal System.Windows.Controls.Canvas HexCanvas;
        
        private bool contentLoaded;
        
        public System.Windows.Media.Color GetColor() {
            return selectedColor;
        }
        
        /// <summary>
        /// Only stores the value. It raises no event and leaves the cells' colours as they are.
        /// </summary>
        public void SetColor(System.Windows.Media.Color value) {
            selectedColor = value;
        }
        
        /// <summary>
        /// Synchronized locks this instance, so concurrent add and remove calls cannot lose a
        /// handler while the delegate is being combined.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddColorChanged(System.EventHandler<ColorChangedEventArgs> handler) {
            colorChanged += handler;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveColorChanged(System.EventHandler<ColorChangedEventArgs> handler) {
            colorChanged -= handler;
        }
        
        /// <summary>
        /// HexCanvas must be connected and sized before this runs, because the centre cell is
        /// placed at half its Width and Height. Every cell is created and linked before ApplyColors
        /// walks the links.
        /// </summary>
        private void BuildPalette() {
            centerButton = new HexButton(this.FindResource(LookupStrings.fys(-1053648772)) as System.Windows.Style);
            System.Windows.Controls.Canvas.SetLeft(centerButton, HexCanvas.Width / 2);
            System.Windows.Controls.Canvas.SetTop(centerButton, HexCanvas.Height / 2);
            HexCanvas.Children.Add(centerButton);
            centerButton.Click += new System.Windows.RoutedEventHandler(HexButton_Click);
            AddNeighbors(centerButton, 1);
            ApplyColors();
        }
        
        private void AddNeighbors(HexButton button, int depth) {
            // BuildPalette starts at depth 1, so calls at depths 1 to 6 add cells and deeper calls
            // return at once.
            if ((depth > 6)) {
                return;
            }
            int direction;
            for (direction = 0; (direction < 6); direction = (direction + 1)) {
                // Only empty slots get a new cell. A slot that an earlier link pass already filled
                // keeps its existing cell.
                if ((button.lym()[direction] == null)) {
                    HexButton neighbor = new HexButton(this.FindResource(LookupStrings.fys(-1053648772)) as System.Windows.Style);
                    // Direction d is at angle d times 60 degrees, at distance HexButton.lyg.
                    // Direction 1 gives the offset (0.5 lyg, 0.866 lyg). Canvas Y grows downward,
                    // so that cell is below and to the right.
                    double left = (System.Windows.Controls.Canvas.GetLeft(button) + (HexButton.lyg * System.Math.Cos(((direction * System.Math.PI)  / 3))));
                    double top = (System.Windows.Controls.Canvas.GetTop(button) + (HexButton.lyg * System.Math.Sin(((direction * System.Math.PI)  / 3))));
                    System.Windows.Controls.Canvas.SetLeft(neighbor, left);
                    System.Windows.Controls.Canvas.SetTop(neighbor, top);
                    HexCanvas.Children.Add(neighbor);
                    button.lym()[direction] = neighbor;
                    neighbor.Click += new System.Windows.RoutedEventHandler(HexButton_Click);
                }
            }
            // Runs after the first loop, so all six slots are filled. Each neighbour links back
            // through its opposite slot and to the two cells it shares with this button. For d =
            // 0, the neighbour's slot 3 is this button, its slot 2 is this button's slot 1, and
            // its slot 4 is this button's slot 5.
            for (direction = 0; (direction < 6); direction = (direction + 1)) {
                HexButton neighbor = button.lym()[direction];
                if ((neighbor != null)) {
                    int opposite = ((direction + 3) 
                                % 6);
                    neighbor.lym()[opposite] = button;
                    int next = ((direction + 1) 
                                % 6);
                    int nextOfNeighbor = ((direction + 2) 
                                % 6);
                    int previous = ((direction + 5) 
                                % 6);
                    int previousOfNeighbor = ((direction + 4) 
                                % 6);
                    neighbor.lym()[nextOfNeighbor] = button.lym()[next];
                    neighbor.lym()[previousOfNeighbor] = button.lym()[previous];
                }
            }
            // The first loop filled all six slots, so each call gets a cell.
            for (direction = 0; (direction < 6); direction = (direction + 1)) {
                AddNeighbors(button.lym()[direction], (depth + 1));
            }
        }
        
        /// <summary>
        /// The centre starts white, and colours spread outward from it. lyh is cleared afterwards
        /// so that a later pass can colour every cell again.
        /// </summary>
        private void ApplyColors() {
            centerButton.lyl(System.Windows.Media.Color.FromScRgb(1f, 1f, 1f, 1f));
            PropagateColor(centerButton);
            foreach (HexButton button in HexCanvas.Children) {
                button.lyh = false;
            }
        }

        /// <summary>
        /// Each uncoloured neighbour gets this button's colour shifted by 1/6 in the channels tied
        /// to its direction. A cell flagged lyh is skipped, so the first path that reaches a cell
        /// decides its colour.
        /// </summary>
        private void PropagateColor(HexButton button) {
            float step = 1f / 6f;
            // A channel at or above 0.99 counts as full. This also absorbs float rounding from
            // sums of 1/6 steps.
            float threshold = 0.99F;
            List<HexButton> pending = new List<HexButton>(6);
            for (int direction = 0; (direction < 6); direction = (direction + 1)) {
                HexButton neighbor = button.lym()[direction];
                if (neighbor == null) {
                    continue;
                }
                if (neighbor.lyh) {
                    continue;
                }
                System.Windows.Media.Color shade = button.lyk();
                // Opposite directions undo each other. From white, direction 0 sees G and B full
                // and drops R to give (0.833, 1, 1). Direction 3 from there raises R back to 1.
                switch (direction) {
                    case 0:
                        if (((shade.ScG < threshold) 
                                    && (shade.ScB < threshold))) {
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG + step)), 1f);
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB + step)), 1f);
                        }
                        else {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR - step)), 1f);
                        }
                        break;
                    case 1:
                        if ((shade.ScB < threshold)) {
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB + step)), 1f);
                        }
                        else {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR - step)), 1f);
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG - step)), 1f);
                        }
                        break;
                    case 2:
                        if (((shade.ScR < threshold) 
                                    && (shade.ScB < threshold))) {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR + step)), 1f);
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB + step)), 1f);
                        }
                        else {
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG - step)), 1f);
                        }
                        break;
                    case 3:
                        if ((shade.ScR < threshold)) {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR + step)), 1f);
                        }
                        else {
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG - step)), 1f);
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB - step)), 1f);
                        }
                        break;
                    case 4:
                        if (((shade.ScR < threshold) 
                                    && (shade.ScG < threshold))) {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR + step)), 1f);
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG + step)), 1f);
                        }
                        else {
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB - step)), 1f);
                        }
                        break;
                    case 5:
                        if ((shade.ScG < threshold)) {
                            shade.ScG = System.Math.Min(System.Math.Max(0f, (shade.ScG + step)), 1f);
                        }
                        else {
                            shade.ScR = System.Math.Min(System.Math.Max(0f, (shade.ScR - step)), 1f);
                            shade.ScB = System.Math.Min(System.Math.Max(0f, (shade.ScB - step)), 1f);
                        }
                        break;
                }
                neighbor.lyl(shade);
                // Flagged at once, so another cell in the same pass cannot recolour it.
                neighbor.lyh = true;
                pending.Add(neighbor);
            }

            // The button is flagged before recursing. The centre is never flagged beforehand, and
            // without this step its neighbours would overwrite it.
            button.lyh = true;
            foreach (HexButton next in pending) {
                PropagateColor(next);
            }
        }
        
        private void HexButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Assumes only HexButtons are wired to this handler.
            HexButton button = (sender as HexButton);
            selectedColor = button.lyk();
            OnColorChanged();
        }
        
        private void OnColorChanged() {
            // The local copy keeps a concurrent RemoveColorChanged from clearing the delegate
            // between the null check and the call.
            EventHandler<ColorChangedEventArgs> handler = colorChanged;
            if ((handler != null)) {
                handler(this, new ColorChangedEventArgs(selectedColor));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053648795), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.HexCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
