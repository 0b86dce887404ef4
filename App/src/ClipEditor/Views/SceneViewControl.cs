/*
 * Hosts the 3D scene in a Windows Forms control that registers itself as the graphics device
 * service. Creating the handle builds the scene, its controller and five tools only on shader
 * model 3 hardware; otherwise scene stays null and painting clears to orange-red. Painting resets
 * a lost device, then renders and presents. Mouse input goes to each checked tool in the tools
 * list, and property changes on characters trigger repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using evveTix.CharacterAnimation;

namespace ClipEditor.Views
{
	public sealed class SceneViewControl : oc
		{
			public bo defaultTool = new bo();

			public wd secondTool = new wd();

			public ft thirdTool = new ft();

			public lo fourthTool = new lo();

			public ps fifthTool = new ps();

			public qq controller;

			/// <summary>
			/// The mouse handlers forward each event to every entry whose IsChecked is true, so
			/// more than one tool can receive the same event.
			/// </summary>
			public List<lf> tools = new List<lf>();

			private yn services;

			private rl scene;

			private lf activeTool;

			private Action<int> indexChangedCallback;

			public rl Scene
        {
            get
            {
                return scene;
            }
        }

        public Action<int> GetIndexChangedCallback()
        {
            return indexChangedCallback;
        }

        public void SetIndexChangedCallback(Action<int> callback)
        {
            indexChangedCallback = callback;
        }

        public event EventHandler ViewChanged;

        /// <summary>
        /// Unchecks the previous tool before replacing it; the new tool's IsChecked is left as the
        /// caller set it.
        /// </summary>
        public void SetActiveTool(lf tool)
        {
            if (activeTool != null)
            {
                activeTool.IsChecked = false;
            }
            activeTool = tool;
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
            // The service container exposes this control as IGraphicsDeviceService and is passed
            // to the scene in fne.
            services = new yn();
            services.hst(typeof(IGraphicsDeviceService), this);
            GraphicsDevice.RenderState.StencilEnable = false;
            int pixelShaderMajor = GraphicsDevice.GraphicsDeviceCapabilities.PixelShaderVersion.Major;
            int vertexShaderMajor = GraphicsDevice.GraphicsDeviceCapabilities.VertexShaderVersion.Major;
            // The scene, controller and tools are created only when either shader stage reports
            // major version 3 or higher, so OnPaint and OnSizeChanged check scene for null.
            if (pixelShaderMajor >= 3 || vertexShaderMajor >= 3)
            {
                scene = new rl();
                // When either of two scene properties named by resource strings changes, the new
                // character or target character gets this control's property handler; a null name
                // is ignored.
                scene.PropertyChanged += new PropertyChangedEventHandler(delegate(object sender, PropertyChangedEventArgs e)
					{
						string propertyName = e.PropertyName;
						if (propertyName == null)
						{
							return;
						}
						if (propertyName == ResourceStrings4.GetString(885926052))
						{
							SubscribeCharacter(scene.Character3D);
						}
						else if (propertyName == ResourceStrings4.GetString(885926070))
						{
							SubscribeCharacter(scene.TargetCharacter3D);
						}
					});
                scene.fne(services);
                scene.__nf05325c0545dde244a94861a();
                controller = new qq(this, scene);
                defaultTool.ebw(scene, this);
                secondTool.ebw(scene, this);
                thirdTool.ebw(scene, this);
                fourthTool.ebw(scene, this);
                fifthTool.ebw(scene, this);
                defaultTool.IsChecked = true;
            }
        }

        private void SubscribeCharacter(Character3D character)
        {
            if (character != null)
            {
                character.PropertyChanged += OnCharacterPropertyChanged;
            }
        }

        private void OnCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character3D character = (Character3D)sender;
            // A character that is no longer the scene's character or target detaches the handler
            // on its next change, so replaced characters stop causing repaints; otherwise the
            // control is invalidated to redraw.
            if ((object)character != scene.Character3D && (object)character != scene.TargetCharacter3D)
            {
                character.PropertyChanged -= new PropertyChangedEventHandler(OnCharacterPropertyChanged);
            }
            else
            {
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A device in NotReset state is reset with the parameters from exl; if it is still not
            // Normal afterwards, nothing is drawn this time.
            if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.NotReset)
            {
                GraphicsDevice.Reset(exl());
            }
            if (GraphicsDevice.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal)
            {
                GraphicsDevice.SetRenderTarget(0, null);
                GraphicsDevice.Viewport = exe;
                if (scene != null)
                {
                    scene.__n3a0f0b51df202399ed0411ba();
                }
                else
                {
                    GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.OrangeRed);
                }
                // The source rectangle matches the viewport size, and a DeviceLostException is
                // swallowed so that the frame is dropped and the next paint checks the device
                // status again.
                Rectangle rect = new Rectangle(0, 0, exe.Width, exe.Height);
                try
                {
                    GraphicsDevice.Present(rect, null, IntPtr.Zero);
                }
                catch (DeviceLostException)
                {
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (scene != null)
            {
                scene.fmp = exe;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // ViewMouseDown is raised before base handling and before any tool sees the press.
            RaiseViewMouseDown();
            base.OnMouseDown(e);
            foreach (lf tool in tools)
            {
                if (tool.IsChecked)
                {
                    tool.__n9f76ca29cf329a0fc64e6f0d(e);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            foreach (lf tool in tools)
            {
                if (tool.IsChecked)
                {
                    tool.__n31c5e4716ba3f3a1ee42e90e(e);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            foreach (lf tool in tools)
            {
                if (tool.IsChecked)
                {
                    tool.__n46cceb24d484b7a63228f26b(e);
                }
            }
        }

        public void RaiseViewChanged()
        {
            if (ViewChanged != null)
            {
                ViewChanged(this, new EventArgs());
            }
        }

        public event EventHandler ViewMouseDown;

        private void RaiseViewMouseDown()
        {
            // Copying the handler to a local makes the null check and the call use the same
            // delegate.
            EventHandler eventHandler = ViewMouseDown;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
	}
}
