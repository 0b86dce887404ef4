/*
 * Hosts a Windows Forms control that draws a 3D scene on the XNA graphics device it provides, and
 * passes mouse input to a list of input UI objects. CreateHandle builds the scene and that list
 * only when the device reports shader model 3 for pixel or vertex shaders; otherwise the scene
 * stays null and painting clears to a solid color. Each UI gets a focus handler, so checking one
 * UI unchecks the previously focused one. Mouse events reach only checked UIs, in list order, and
 * property changes on the scene's characters trigger repaints. ScenePage and HintPanel load their
 * XAML once in InitializeComponent and wire named elements and button handlers in Connect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

using cytaRia;
using Microsoft.Xna.Framework.Input;

using evveTix.CharacterAnimation;

namespace App.BoneSelection
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Acts as its own IGraphicsDeviceService for the component it creates; the m_ fields are
    /// written by event handlers and read by the mouse and paint overrides.
    /// </summary>
    public sealed class PageCache : GraphicsDeviceControl
    {
        /// <summary>
        /// Null before CreateHandle runs, and it stays null if the shader check in CreateHandle
        /// fails.
        /// </summary>
        public Scene         Scene { get { return this.m_scene; } }
        public Action<int>   GetFrameHandler() { return this.m_EnableMouse; }

        /// <summary>
        /// Replaces any earlier delegate rather than combining with it; GetFrameHandler returns the
        /// last one set, or null.
        /// </summary>
        public void SetFrameHandler(Action<int> v)
        {
            this.m_EnableMouse = v;
        }

        TestGame2Component m_component;
        Scene       m_scene;
        /// <summary>
        /// The UI that was last checked through its focus handler; null until the first UI is
        /// checked.
        /// </summary>
        IInputUI    m_focusIUI;
        /// <summary>
        /// Starts empty so the mouse overrides loop zero times when CreateHandle skips building the
        /// list.
        /// </summary>
        IInputUI[]  m_uis = new IInputUI[0];

        public readonly CameraUI  pageButtonH;
        public readonly HintUI    pageButtonI;
        public readonly BodyMapUI pageButtonJ;
        public readonly SceneUI   pageButtonK;
        public readonly EditorUI  pageButtonL;

        public readonly HevolutionPlayerUI pageButtonG;

        /// <summary>
        /// Raised by RaiseMouseEnter; subscribers are added through AddMouseEnterHandler.
        /// </summary>
        event EventHandler m_onRendering;

        /// <summary>
        /// Button recorded at mouse down, or None when a UI consumed the press; OnMouseClick
        /// compares the click's button against it.
        /// </summary>
        MouseButtons m_mouseButton = MouseButtons.None;
        /// <summary>
        /// Location of the last press, used by OnMouseClick to measure how far the pointer moved.
        /// </summary>
        System.Drawing.Point m_mouseDownPosition;
        /// <summary>
        /// Raised at the start of every mouse press through RaiseMouseOut; subscribers come from
        /// AddMouseClickHandler.
        /// </summary>
        event EventHandler m_onMouseOut;
        Action<int> m_EnableMouse;

        /// <summary>
        /// Synchronized locks the instance around the delegate combine, so concurrent add and
        /// remove calls don't overwrite each other's result.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddMouseEnterHandler(EventHandler v)
        {
            m_onRendering += v;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveMouseEnterHandler(EventHandler v)
        {
            m_onRendering -= v;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddMouseClickHandler(EventHandler v)
        {
            m_onMouseOut += v;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveMouseClickHandler(EventHandler v)
        {
            m_onMouseOut -= v;
        }

        /// <summary>
        /// GraphicsDevice is used only after base.CreateHandle returns, so the base call must come
        /// first.
        /// </summary>
        protected override void CreateHandle()
        {
            base.CreateHandle();

            this.m_component = new TestGame2Component();
            // Registers this control under IGraphicsDeviceService with the component before the
            // scene loads content through it.
            this.m_component.AddService(typeof(IGraphicsDeviceService), this);
            
            this.GraphicsDevice.RenderState.StencilEnable = false;
            
            var pShaderVer = this.GraphicsDevice.GraphicsDeviceCapabilities.PixelShaderVersion.Major;
            var vShaderVer = this.GraphicsDevice.GraphicsDeviceCapabilities.VertexShaderVersion.Major;

            // One shader type reaching major version 3 is enough; for example pixel 2 with vertex
            // 3 passes. If neither does, no scene or UI list is built and OnPaint clears to
            // OrangeRed.
            if (pShaderVer >= 3 || vShaderVer >= 3)
            {

                this.m_scene = new Scene();
                // Subscribed before LoadContent and InitializeCharacter3D, so character property
                // changes raised during setup already reach BindCharacterChanged.
                this.m_scene.PropertyChanged += this.scene_PropertyChanged;
                this.m_scene.LoadContent(this.m_component);
            
                this.m_scene.InitializeCharacter3D();

                // List order sets priority: down, click and wheel events go to the earliest
                // checked UI that handles them.
                this.m_uis = new IInputUI[] { 
                    this.pageButtonH, 
                    this.pageButtonI, 
                    this.pageButtonJ, 
                    this.pageButtonK, 
                    this.pageButtonL,
                    this.pageButtonG, 
                };

                foreach (var ui in this.m_uis)
                {
                    ui.RegisterParams(m_scene, this);

                    // The sender is the UI whose checked state changed. Unchecking also calls this
                    // handler, but it is ignored; checking another UI unchecks the stored one and
                    // takes its place.
                    ui.SetFocusEventHandler(
                        delegate(object sender, EventArgs e)
                        {
                            var focusUI = (IInputUI)sender;

                            if (focusUI.IsChecked)
                            {
                                if (this.m_focusIUI != null)
                                {
                                    this.m_focusIUI.IsChecked = false;
                                }

                                this.m_focusIUI = focusUI;
                            }
                        }
                    );
                }

                // Starts with pageButtonH checked so mouse events have a target from the start.
                this.pageButtonH.IsChecked = true;
            }
        }

        /// <summary>
        /// Rebinds only for the two character properties; any other property name returns with no
        /// action.
        /// </summary>
        void scene_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
            default:
                return;
            case "TargetCharacter3D":
                this.BindCharacterChanged(this.m_scene.TargetCharacter3D);
                break;

            case "Character3D":
                this.BindCharacterChanged(this.m_scene.Character3D);
                break;
            }
        }

        /// <summary>
        /// Null characters are skipped. Each call adds one more subscription, so a character bound
        /// twice receives the handler twice.
        /// </summary>
        void BindCharacterChanged(Character3D c)
        {
            if (c != null)
            {
                c.PropertyChanged += this.character3D_PropertyChanged;
            }
        }

        /// <summary>
        /// A character that is no longer the scene's Character3D or TargetCharacter3D unsubscribes
        /// on its next property change, not at the moment it is replaced. For a current character,
        /// any change only invalidates the control to schedule a repaint.
        /// </summary>
        void character3D_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var c = (Character3D)sender;

            if (c != this.m_scene.Character3D && c != this.m_scene.TargetCharacter3D)
            {
                c.PropertyChanged -= this.character3D_PropertyChanged;
                return;
            }
            else
            {
                this.Invalidate();
            }
        }
        
        /// <summary>
        /// A device in NotReset state is reset with PresentParams first; if the status is still not
        /// Normal after that, nothing is drawn during this paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.NotReset)
            {
                this.GraphicsDevice.Reset(this.PresentParams());
            }

            if (this.GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
            {
                // Points rendering back at the default target and this control's viewport before
                // the scene draws.
                this.GraphicsDevice.SetRenderTarget(0, null);
                this.GraphicsDevice.Viewport = this.Viewport;

                if (this.m_scene != null)
                {
                    this.m_scene.Redraw();
                }
                else
                {
                    this.GraphicsDevice.Clear(Color.OrangeRed);
                }

                // Covers the whole viewport from the origin, so a 640x480 viewport gives
                // (0,0,640,480); DrawSceneEdit draws after either the scene or the clear.
                var r = new Microsoft.Xna.Framework.Rectangle(0, 0, this.Viewport.Width, this.Viewport.Height);
                RenderDevice.DrawSceneEdit(this.GraphicsDevice, r);
            }
        }


        /// <summary>
        /// Keeps the scene's viewport in step with the control's size; skipped when no scene was
        /// built.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (this.m_scene != null)
            {
                this.m_scene.Viewport = this.Viewport;
            }
        }

        /// <summary>
        /// Takes keyboard focus on hover only while no hint window is showing.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (MyHintWindow.GetCurrentShowingWindow() == null)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// The mouse-out event is raised before any UI sees the press. Checked UIs are offered the
        /// press in list order until one returns true; a handled press records None, so the click
        /// that follows is not dispatched.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.RaiseMouseOut();

            base.OnMouseDown(e);

            bool handled = false;

            foreach (var ui in this.m_uis)
            {
                if (ui.IsChecked )
                {
                    handled = ui.MouseDown(e);
                    if (handled) break;
                }
            }
            
            this.m_mouseButton = handled ? MouseButtons.None : e.Button;
            this.m_mouseDownPosition = e.Location;
        }

        /// <summary>
        /// Every checked UI receives the release, because no result is checked and the loop never
        /// stops early.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            foreach (var ui in this.m_uis)
            {
                if (ui.IsChecked )
                {
                    ui.MouseUp(e);
                }
            }
        }
    
        /// <summary>
        /// Every checked UI receives the move, with no early stop.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            foreach (var ui in this.m_uis)
            {
                if (ui.IsChecked )
                {
                    ui.MouseMove(e);
                }
            }
        }

        /// <summary>
        /// A click is dispatched only if mouse down recorded the same button and the pointer stayed
        /// within the system drag distance. With a horizontal minimum of 4, a press at x=10 and a
        /// click at x=13 (offset 3) still dispatches, while x=15 (offset 5) does not.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            bool handled = false;
            bool moveMouse = IsBeyondDragDistance(new System.Windows.Point(e.X - this.m_mouseDownPosition.X, e.Y - this.m_mouseDownPosition.Y));
            
            if (this.m_mouseButton == e.Button && moveMouse == false)
            {
                foreach (var ui in this.m_uis)
                {
                    if (ui.IsChecked )
                    {
                        handled = ui.MouseClick(e);
                        if (handled) break;
                    }
                }
            }
        }

        /// <summary>
        /// The first checked UI that returns true stops the wheel dispatch.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            bool handled = false;

            foreach (var ui in this.m_uis)
            {
                if (ui.IsChecked )
                {
                    handled = ui.MouseWheel(e);
                    if (handled) break;
                }
            }
        }


        /// <summary>
        /// Notifies subscribers, then invalidates the control so it repaints.
        /// </summary>
        public void RaiseMouseEnter()
        {
            DelegateHelper.RaiseEvent(this, this.m_onRendering);
            this.Invalidate();
        }

        void RaiseMouseOut()
        {
            DelegateHelper.RaiseEvent(this, this.m_onMouseOut);
        }

        /// <summary>
        /// The comparison is strict, so an offset equal to the minimum is not a drag; exceeding the
        /// limit on either axis alone is enough.
        /// </summary>
        internal static bool IsBeyondDragDistance(System.Windows.Point s)
        {
            return Math.Abs(s.X) > SystemParameters.MinimumHorizontalDragDistance ||  Math.Abs(s.Y) > SystemParameters.MinimumVerticalDragDistance;
        }
    }
}

namespace App.BoneSelection
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    using evveTix.Hint;

    /// <summary>
    /// Answers IWizardStep with fixed values: status Loaded, title "Hint", SetOwner true, tool
    /// handlers ignored, and CreateInstance unsupported.
    /// </summary>
    internal sealed class ScenePage : WizardPageBase, System.Windows.Markup.IComponentConnector, IWizardStep
    {
        
        internal System.Windows.Controls.Image Image1;
        
        internal System.Windows.Controls.TextBlock TitleText;
        
        internal System.Windows.Controls.TextBlock SubtitleText;
        
        internal System.Windows.Controls.TextBlock BodyText;
        
        internal System.Windows.Controls.TextBlock FooterText;
        
        private bool _contentLoaded;
        
        
        LoadStatus IWizardStep.GetLoadStatus()
        {
            return LoadStatus.Loaded;
        }
        
        string IWizardStep.GetTitle()
        {
            return "Hint";
        }
        
        /// <summary>
        /// Closes through FreeWindowManager, passing this page as the window to close.
        /// </summary>
        void IWizardStep.CloseHint()
        {
            FreeWindowManager.CloseFreeWindow(this);
        }
        
        /// <summary>
        /// Throws NotSupportedException on every call.
        /// </summary>
        IWizardStep IWizardStep.CreateInstance()
        {
            throw new System.NotSupportedException();
        }
        
        bool IWizardStep.SetOwner()
        {
            return true;
        }
        
        /// <summary>
        /// The handler argument is ignored by both the add and the remove method.
        /// </summary>
        void IWizardStep.AddAutomatedTools(System.EventHandler v)
        {
        }
        
        void IWizardStep.RemoveAutomatedTools(System.EventHandler v)
        {
        }
        
        /// <summary>
        /// The _contentLoaded guard makes the XAML load happen once; later calls return at once.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex.Lite.UI;V2.3.1.149;component/hint.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// The XAML loader calls this once per named element; IDs 1 to 5 store the target in the
        /// matching field, and any other ID only marks the content as loaded.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            default:
                this._contentLoaded = true;
                break;
            case 1:
                this.Image1 = ((System.Windows.Controls.Image)(target));
                return;
            case 2:
                this.TitleText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 3:
                this.SubtitleText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 4:
                this.BodyText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 5:
                this.FooterText = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
        }
    }

    /// <summary>
    /// User control whose button opens a hint window through MyHintWindow and closes it when
    /// pressed again.
    /// </summary>
    public sealed class HintPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// Registered without metadata, so values take type defaults: Hint is null and HintWidth
        /// reads 0 until set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HintProperty = System.Windows.DependencyProperty.Register("Hint", typeof(UIElement), typeof(HintPanel));
        
        public static readonly System.Windows.DependencyProperty HintPositionProperty = System.Windows.DependencyProperty.Register("HintPosition", typeof(evveTix.Hint.HintPosition), typeof(HintPanel));
        
        public static readonly System.Windows.DependencyProperty HintWidthProperty = System.Windows.DependencyProperty.Register("HintWidth", typeof(int), typeof(HintPanel));
        
        /// <summary>
        /// Window created by the last click; cleared when the preview handler closes it.
        /// </summary>
        private MyHintWindow m_hintWindow;
        
        private bool _contentLoaded;
        /// <summary>
        /// Hint XAML
        /// </summary>
        public UIElement Hint
        {
            get
            {
                return ((UIElement)(this.GetValue(HintProperty)));
            }
            set
            {
                this.SetValue(HintProperty, value);
            }
        }
        
        public evveTix.Hint.HintPosition HintPosition
        {
            get
            {
                return ((evveTix.Hint.HintPosition)(this.GetValue(HintPositionProperty)));
            }
            set
            {
                this.SetValue(HintPositionProperty, value);
            }
        }
        
        public int HintWidth
        {
            get
            {
                return ((int)(this.GetValue(HintWidthProperty)));
            }
            set
            {
                this.SetValue(HintWidthProperty, value);
            }
        }
        
        /// <summary>
        /// Each click stores a new instance from MyHintWindow.CreateInstance, replacing the earlier
        /// reference.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_hintWindow = MyHintWindow.CreateInstance(this);
        }
        
        /// <summary>
        /// PreviewMouseDown runs before the button handles the press. When this panel's window is
        /// the one showing, it is closed and the event is marked handled, so the button doesn't
        /// process the press and open it again. The null check keeps two nulls from counting as a
        /// match.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.m_hintWindow == MyHintWindow.GetCurrentShowingWindow() && MyHintWindow.GetCurrentShowingWindow() != null)
            {
                m_hintWindow.Close();

                m_hintWindow = null;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Loads the XAML once, guarded by _contentLoaded just as in ScenePage.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex.Lite.UI;V2.3.1.149;component/hintbutton.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// ID 1 attaches both Click and PreviewMouseDown to the button; any other ID falls through
        /// and marks the content as loaded.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);

                ((System.Windows.Controls.Button)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Button_PreviewMouseDown);
                return;
            }
            this._contentLoaded = true;
        }
    }
}
