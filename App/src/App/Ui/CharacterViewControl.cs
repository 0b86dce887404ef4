/*
 * IndexOfConverter maps a CharacterKind to its position in CharacterKind.All and back, for
 * bindings. CharacterViewControl hosts an XNA Scene3D and the six interaction tools that drive it.
 * Initialize builds the scene only on shader model 3 hardware, watches its characters so their
 * changes trigger repaints, and wires the tools so that only one stays checked. Mouse input is
 * passed to the checked tools in array order. OnMouseDown records the pressed button and point so
 * that OnMouseClick can tell a click from a drag. OnPaint resets the device when needed, runs the
 * scene and then draws the debug overlay.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using cytaRia;
using evveTix.CharacterAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Ui
{
    #region Custom IValueConverters
    /// <summary>
    /// Null passes through both ways; ConvertBack expects an int index into CharacterKind.All.
    /// </summary>
    public sealed class IndexOfConverter : IValueConverter
    {
        #region IValueConverter Interface
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            return CharacterKind.All.IndexOf((CharacterKind)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            return CharacterKind.All[(int)value];

        }
        #endregion
    }

    #endregion

    public sealed class CharacterViewControl : XnaControl
    {
        /// <summary>
        /// Stays null unless Initialize finds shader model 3 support; paint, resize and character
        /// handlers check for null.
        /// </summary>
        Scene3D mScene;

        // interaction components
        ToolButton lastControllerTool;
        public readonly OrbitTool OrbitButton;
        public readonly PanTool PanButton;
        public readonly ZoomTool ZoomButton;
        public readonly RotateTool RotateButton;
        public readonly SelectTool SelectButton;
        public readonly MeasureTool MeasureButton;

        // collection of interaction tools
        ToolButton[] controllerTools = new ToolButton[0];

        public Scene3D Scene
        {
            get { return mScene; }
        }

        #region OnMouseMove / OnMouseDown etc.
        /// <summary>
        /// Set in OnMouseDown to None when a tool consumed the press, so the matching OnMouseClick
        /// finds no button match and sends no click to the tools.
        /// </summary>
        System.Windows.Forms.MouseButtons mouseDownButton;
        System.Drawing.Point mouseDownPoint;

        /// <summary>
        /// Synchronized locks the instance, so concurrent add and remove calls cannot overwrite
        /// each other's delegate combine.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddRenderRequestedHandler(EventHandler handler)
        {
            mRenderRequested += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveRenderRequestedHandler(EventHandler handler)
        {
            mRenderRequested -= handler;
        }
        EventHandler mRenderRequested;

        private Action<int> mFrameAction;
        public Action<int> GetFrameAction()
        {
            return mFrameAction;
        }

        public void SetFrameAction(Action<int> act)
        {
            mFrameAction = act;
        }

        private Action<Bone3D> mBoneAction;
        public Action<Bone3D> GetBoneAction()
        {
            return mBoneAction;
        }

        public void SetBoneAction(Action<Bone3D> action)
        {
            mBoneAction = action;
        }

        /// <summary>
        /// Does nothing when no bone action has been set.
        /// </summary>
        internal void InvokeBoneAction(Bone3D bone)
        {
            if (GetBoneAction() != null)
                GetBoneAction().Invoke(bone);
        }

        #endregion

        #region initMethod / Draw / etc
        public override void Initialize()
        {
            base.Initialize();

            GraphicsDevice.RenderState.StencilEnable = false;

            // Either a pixel or a vertex shader of major version 3 or higher is enough; otherwise
            // no scene or tools are set up and OnPaint clears to OrangeRed.
            if (GraphicsDevice.GraphicsDeviceCapabilities.PixelShaderVersion.Major >= 3 ||
                GraphicsDevice.GraphicsDeviceCapabilities.VertexShaderVersion.Major >= 3)
            {
                var sceneControllers = new Scene3D();
                // Two of the watched property names subscribe to the new main or target character,
                // and a third only repaints. A null property name returns early.
                sceneControllers.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                {
                    var mainScene = (Scene3D)sender;
                    string propertyName = e.PropertyName;
                    if (propertyName == null)
                        return;

                    if (propertyName == LookupStrings.fys(-1053625324))
                        WatchCharacter(mainScene.Character3D);
                    else if (propertyName == LookupStrings.fys(-1053625338))
                        WatchCharacter(mainScene.TargetCharacter3D);
                    else if (propertyName == LookupStrings.fys(-1053625106))
                        Invalidate();
                };
                sceneControllers.avh(mom);
                
                sceneControllers.LoadContent();
                // Assigned only after LoadContent, so mScene never refers to a scene whose content
                // has not been loaded.
                mScene = sceneControllers;

                // This order is the dispatch order in every mouse handler: Pan first, Orbit last.
                controllerTools = new ToolButton[] { PanButton, ZoomButton, RotateButton, SelectButton, MeasureButton, OrbitButton };
                foreach (var it in controllerTools)
                {
                    it.gtk(sceneControllers, this);
                    it.gtm(new EventHandler(OnToolCheckedChanged));
                }
                // Pan is the active tool from the start.
                PanButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Keeps at most one tool checked: checking a tool unchecks the previous one. Unchecking a
        /// tool changes nothing here.
        /// </summary>
        private void OnToolCheckedChanged(object sender, EventArgs e)
        {
            var it = (ToolButton)sender;
            if (it.IsChecked)
            {
                if (lastControllerTool != null && lastControllerTool != it)
                    lastControllerTool.IsChecked = false;

                lastControllerTool = it;
            }
        }

        private void WatchCharacter(Character3D character)
        {
            if (character != null)
                character.PropertyChanged += OnCharacterPropertyChanged;
        }

        /// <summary>
        /// Subscriptions are removed lazily. A character that is no longer the main or target
        /// character unsubscribes on its next change instead of repainting. With no scene, every
        /// change repaints.
        /// </summary>
        private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var character = (Character3D)sender;
            if (mScene != null)
            {
                if (character != mScene.Character3D && character != mScene.TargetCharacter3D)
                {
                    character.PropertyChanged -= OnCharacterPropertyChanged;
                    return;
                }
            }
            Invalidate();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (GraphicsDevice == null)
                return;
            // A NotReset device is reset with the parameters from mov(). The frame is drawn only
            // if the status then reads Normal, so a lost device skips the frame.
            if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.NotReset)
            {
                // We reset the GraphicsDevice here
                GraphicsDevice.Reset(mov());
            }

            if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
            {
                // Unbinding render target 0 makes drawing go to the back buffer, even if the scene
                // bound another target earlier.
                GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
                GraphicsDevice.Viewport = moj;

                // Calls update and draw
                var mScene = Scene;
                if (mScene != null)
                    mScene.Run();
                else
                    GraphicsDevice.Clear(Color.OrangeRed);

                // The overlay covers the whole viewport and is drawn after the scene, so it
                // appears on top.
                Rectangle rect = new Rectangle(0, 0, moj.Width, moj.Height);
                DebugOverlay.gvg(GraphicsDevice, rect);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the scene's giq in step with the viewport moj after each resize.
            if (Scene != null)
                Scene.giq = moj;
        }

        /// <summary>
        /// Render-requested handlers are raised before the control invalidates itself.
        /// </summary>
        public void RequestRedraw()
        {
            DelegateHelper.RaiseEvent(this, mRenderRequested);
            Invalidate();
        }

        #endregion

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // if the main window is activated
            if (System.Windows.Application.Current.MainWindow.IsActive)
            {
                Focus();
            }
        }


        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs mea)
        {
            // Selection-changed is raised on every press, before any tool sees the event.
            NotifySelectionChanged();

            base.OnMouseDown(mea);

            bool consumed = false;
            // The loop stops at the first checked tool that consumes the press. Because
            // OnToolCheckedChanged keeps one tool checked, this is normally the active tool.
            foreach (var tool in controllerTools)
            {
                if (true == tool.IsChecked)
                {
                    consumed = tool.ConsumeMouseEvent(mea);
                    if (consumed)
                        break;
                }
            }
            if (consumed)
                mouseDownButton = System.Windows.Forms.MouseButtons.None;
            else
                mouseDownButton = mea.Button;
            mouseDownPoint = mea.Location;
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs mea)
        {
            base.OnMouseUp(mea);

            foreach (var tool in controllerTools)
            {
                if (true == tool.IsChecked)
                    tool.ConsumeMouseUpEvent(mea);
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs mea)
        {
            base.OnMouseMove(mea);

            foreach (var tool in controllerTools)
            {
                if (true == tool.IsChecked)
                    tool.ConsumeMouseMoveEvent(mea);
            }
        }

        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs mea)
        {
            base.OnMouseClick(mea);

            // The offset is measured from the press point. For example, with a horizontal
            // threshold of 4, pressing at (10,10) and releasing at (14,10) is still a click, while
            // (15,10) is a drag.
            bool isDrag = IsBeyondDragThreshold(new System.Windows.Point(mea.X - mouseDownPoint.X, mea.Y - mouseDownPoint.Y));

            bool consumed = false;
            // Tools get the click only if the same button went down unconsumed and the pointer
            // stayed within the drag threshold.
            if (mouseDownButton == mea.Button && !isDrag)
            {

                foreach (var tool in controllerTools)
                {
                    if (true == tool.IsChecked)
                    {
                        consumed = tool.ConsumeMouseClickEvent(mea);
                        if (consumed)
                            return;
                    }
                }
            }
        }

        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs mea)
        {
            base.OnMouseWheel(mea);

            // As with presses, the first checked tool that consumes the wheel event ends the
            // dispatch.
            bool consumed = false;
            foreach (var tool in controllerTools)
            {
                if (true == tool.IsChecked)
                {
                    consumed = tool.ConsumeMouseWheelEvent(mea);
                    if (consumed)
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSelectionChangedHandler(EventHandler handler)
        {
            mSelectionChanged += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveSelectionChangedHandler(EventHandler handler)
        {
            mSelectionChanged -= handler;
        }
        EventHandler mSelectionChanged;

        void NotifySelectionChanged()
        {
            DelegateHelper.RaiseEvent(this, mSelectionChanged);
        }

        /// <summary>
        /// Uses absolute values, so direction does not matter. Exceeding the threshold on either
        /// axis is enough, and equalling it is not.
        /// </summary>
        internal static bool IsBeyondDragThreshold(System.Windows.Point point_)
        {
            return Math.Abs(point_.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance
                   || Math.Abs(point_.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance;
        }
    }
}
