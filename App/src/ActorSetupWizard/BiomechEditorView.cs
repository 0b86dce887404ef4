namespace ActorSetupWizard
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Controls;

	public sealed partial class BiomechEditorView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		private System.Windows.Window mainWindow;
		public BoneMetricsWindow MetricsWindow;
		private zensaNix.ExpandersStateHelper expandersState;
		private System.DateTime processingStartTime;
		private bool isTogglingExpander;
		internal System.Windows.Controls.Expander DepthCameraExpander;
		internal System.Windows.Controls.ListView ProfileListView;
		internal System.Windows.Controls.CheckBox ProfileCheckBox;
		internal System.Windows.Controls.CheckBox ExportCheckBox;
		internal System.Windows.Controls.Slider ProfileSlider;
		private ActorEditor firstActorEditor;
		private ContextMenu firstContextMenu;
		private ActorEditor secondActorEditor;
		private ContextMenu secondContextMenu;
		private Expander bonesExpander;
		private ListView bonesListView;
		internal System.Windows.Controls.Expander DisplayExpander;
		internal System.Windows.Controls.CheckBox ShowHiddenCheckBox;
		internal System.Windows.Controls.CheckBox ShowJointsCheckBox;
		internal System.Windows.Controls.CheckBox ShowLabelsCheckBox;
		internal System.Windows.Controls.Expander MetricsExpander;
		internal System.Windows.Controls.CheckBox MetricXCheckBox;
		internal System.Windows.Controls.CheckBox MetricYCheckBox;
		internal System.Windows.Controls.CheckBox MetricZCheckBox;
		internal System.Windows.Controls.CheckBox MetricAngleCheckBox;
		internal System.Windows.Controls.CheckBox MetricSpeedCheckBox;
		private bool contentLoaded;

		public BiomechEditorView()
		{
			this.InitializeComponent();

			//Because RibbonWindow levae the current main application window in a non-canonical state (not maximized nor normal),
			//explicitly save a reference to main window at this point.
			this.mainWindow = Application.Current.MainWindow;

			this.ShareNameScope(new ContextMenu[] { this.firstContextMenu, this.secondContextMenu });

			this.MetricsWindow = null;

			this.expandersState = new zensaNix.ExpandersStateHelper();
			this.expandersState.Register(this.DepthCameraExpander, false);
			this.expandersState.Register(this.bonesExpander, true);
			this.expandersState.Register(this.MetricsExpander, true);
			this.expandersState.Register(this.DisplayExpander, true);

			DataContextChanged += OnDataContextChanged;
		}

		public static readonly RoutedCommand EnableAllCommand = new RoutedCommand();
		public static readonly RoutedCommand DisableAllCommand = new RoutedCommand();
		public static readonly RoutedCommand ExportProfileCommand = new RoutedCommand();
		public static readonly RoutedCommand CopyBonesCommand = new RoutedCommand();
		public static readonly RoutedCommand ExportBonesCommand = new RoutedCommand();

		private evveTix.Biomech.Editor.BiomechEditor GetEditor()
		{
			var m_ = this.DataContext as evveTix.Biomech.Editor.BiomechEditor;
			return m_;
		}

		private void ShareNameScope(ContextMenu[] menus)
		{
			foreach (ContextMenu m_ in menus)
			{
				NameScope.SetNameScope(m_, NameScope.GetNameScope(this));
			}
		}

		private void OnSaveProfileClick(object sender, RoutedEventArgs e)
		{
			string bmp_name = GetEditor().SuggestFileNameForBiomechExport(null);
			string fileName = null;
			bool? res = false;
			this.StoreSettings();
			using (FileExportDialog helper = FileExportDialog.xpx<cytaRia.FileType>(FileTypes.tba, "Biomech profile"))
			{
				helper.xpz(FileTypes.tay.SetExtension(bmp_name + ".ProFile"));
				res = helper.xqk(mainWindow);
				fileName = helper.xpy();
			}
			if (res == true)
			{
				GetEditor().SaveAsXml(fileName);
			}
		}

		internal void LoadProfileSafely(string uri)
		{
			try
			{
				GetEditor().LoadProfile(uri);
			}
			catch (Exception ex)
			{

				MessageBox.Show(mainWindow,
								  string.Format("File '{0}' is invalid, or apparently corrupted: {1}", uri, ex.Message),
								  "File is invalid",
								  MessageBoxButton.OK,
								  MessageBoxImage.Error);
				return;
			}
		}

		void OnProfileLoaded(object sender, EventArgs e)
		{
			if (MetricsWindow != null && GetEditor().PlotWinSettings.afzh() != 0)
				GetEditor().PlotWinSettings.afzs(MetricsWindow);

			this.RefreshMetricsWindow();

			this.StoreSettings();
		}

		private void RefreshMetricsWindow()
		{
			if (MetricsWindow != null)
			{
				MetricsWindow.ajit();
			}
		}

		private void OnEnableExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.UpdateClip(null, true);
		}

		private void OnDisableExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.UpdateClip(null, false);
		}

		protected void BeginProcessing(ActorModel progressOwner)
		{
			processingStartTime = DateTime.Now;
			progressOwner.ProcessingProgress.Show(false, string.Empty);
			progressOwner.Scene.zrw();
		}

		protected void EndProcessing(ActorModel progressOwner)
		{
			progressOwner.ProcessingProgress.Hide(false);
			progressOwner.Scene.zrw();
		}

		private void UpdateProgress(ActorModel context, float percent)
		{
			if ((int)percent % 3 == 0)
				context.Scene.zrw();
			ProcessingTimer.aeof();
			context.ProcessingProgress.ElapsedTime = System.DateTime.Now - processingStartTime;
			if (percent > 0)
				context.ProcessingProgress.RemainingTime = new TimeSpan((long)(context.ProcessingProgress.ElapsedTime.Ticks * (100 - percent) / percent));
			context.ProcessingProgress.Progress = percent / 100;
		}

		private void OnExportMatExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ExportBonesData(ExportFormat.Mat);
		}

		private void OnExportTsvExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ExportBonesData(ExportFormat.Tsv);
		}

		private void StoreSettings()
		{
			try
			{
				GetEditor().StoreToRegistry();
			}
			catch (System.Exception)
			{
				// If something goes unspectedly wrong while playing with the registry, just swallow
				// the exception and don't bother the user about that failure
			}
		}

		private void RestoreSettings()
		{
			try
			{
				GetEditor().RestoreFromRegistry();

				this.RefreshMetricsWindow();
			}
			catch (System.Exception)
			{
				// If something goes unspectedly wrong while playing with the registry, just swallow
				// the exception and don't bother the user about that failure
			}
		}

		private void OnPlotData(object sender, EventArgs e)
		{
			if (System.Diagnostics.Debugger.IsAttached)
			{
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}

			var w_PlotWinSettings_ = GetEditor().PlotWinSettings.afzr();
			this.StoreSettings();

			BoneMetric[] plotData = GetEditor().GetBonesMetricValues(false);
			if (plotData != null)
			{
				if (MetricsWindow != null)
				{
					if (MetricsWindow.WindowState == System.Windows.WindowState.Minimized)
						MetricsWindow.WindowState = System.Windows.WindowState.Normal;

					if (!MetricsWindow.ajiw(plotData)) Dialogs.fzg(Application.Current.MainWindow, "Close plots window you are using and press 'plot' again", "Plots loading error");
				}
				else
				{
					MetricsWindow = BoneMetricsWindow.ajiv(plotData, GetEditor());
					if (MetricsWindow != null)
					{
						MetricsWindow.Owner = mainWindow;
						MetricsWindow.Closed += OnMetricsWindowClosed;
						w_PlotWinSettings_.afzs(MetricsWindow);
						MetricsWindow.Show();
					}
					else
					{
						Dialogs.fzg(Application.Current.MainWindow, "Close plots window you are using and press 'plot' again", "Plots loading error");
						return;
					}
				}
				MetricsWindow.ajim.ShowFrameTracker(GetEditor().MocapContext.CurrentFrame);
			}
		}

		private void OnMetricsWindowClosed(object sender, EventArgs e)
		{
			//Very important to unregister handler here, to free the resources associated with the window
			((System.Windows.Window)sender).Closed -= OnMetricsWindowClosed;
			MetricsWindow = null;
		}

		public void RefreshProject()
		{
			if (GetEditor() == null)
				return;
			if (MetricsWindow != null)
			{
				MetricsWindow.Close();
				MetricsWindow = null;
			}
			GetEditor().OnProjectChanged();
			DepthCameraExpander.Visibility = (GetEditor().DepthDataAvailable) ? Visibility.Visible : Visibility.Collapsed;
			GetEditor().LoadBonesExportMap();
			GetEditor().ResetDepthCameraExportMap();
			RestoreSettings();
		}

		private void OnExpandBoneButtonClick(object sender, RoutedEventArgs e)
		{
			string tag = (string)((System.Windows.Controls.Primitives.ToggleButton)sender).Tag;
			GetEditor().ExpandBoneButtonStateChanged(tag.Trim());
		}

		public void SelectBoneInList(evveTix.CharacterAnimation.Bone3D bone)
		{
			if (bonesListView == null || bonesListView.Items == null || bone == null)
				return;
			foreach (evveTix.Biomech.Editor.BonesExportProfileItem i_ in bonesListView.Items)
			{
				if (!i_.Bones.Contains(bone))
					continue;
				bonesListView.SelectedItem = i_;
				bonesListView.ScrollIntoView(i_);
				break;
			}
		}

		private void OnExpanderToggled(object sender, RoutedEventArgs e)
		{
			if (isTogglingExpander)
				return; // stop re-entrance
			Expander w_expander = (Expander)sender;
			this.isTogglingExpander = true;
			this.expandersState.ToggleExpander(w_expander);
			this.isTogglingExpander = false;
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/ixmeDex;component/biomech/editor/ui/biomecheditorview.xaml", System.UriKind.Relative);


			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateDelegate(Type delegateType, string handler)
		{
			System.Delegate s_ = System.Delegate.CreateDelegate(delegateType, this, handler);
			return s_;
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 2:
					((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnDisableExecuted);
					return;
				case 3:
					((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnEnableExecuted);
					return;
				case 4:
					((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnExportTsvExecuted);
					return;
				case 5:
					((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnBonesCommandExecuted);

					((System.Windows.Input.CommandBinding)(target)).CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(this.OnBonesCommandCanExecute);

					return;
				case 6:
					((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnExportMatExecuted);
					return;
				case 7:
					((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler((object sender, RoutedEventArgs args) =>
            {
                bool? r_ = null;
                string u_ = null;
                using (FileImportDialog w_ = FileImportDialog.ols<cytaRia.FileType>(FileTypes.tba, "Biomech profile"))
                {
                    r_ = w_.olz(mainWindow);
                    u_ = w_.olt();
                }
                if (r_ == true)
                {
                    this.LoadProfileSafely(u_);
                }
            });
					return;
				case 8:
					((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSaveProfileClick);
					return;
				case 9:
					this.DepthCameraExpander = ((System.Windows.Controls.Expander)(target));

					this.DepthCameraExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					this.DepthCameraExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					return;
				case 10:
					this.ProfileListView = ((System.Windows.Controls.ListView)(target));
					return;
				case 11:
					this.ProfileCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 12:
					this.ExportCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 13:
					this.ProfileSlider = ((System.Windows.Controls.Slider)(target));
					return;
				case 14:
					this.firstActorEditor = ((ActorEditor)(target));
					return;
				case 15:
					this.firstContextMenu = ((System.Windows.Controls.ContextMenu)(target));
					return;
				case 16:
					((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMenuButtonClick);
					return;
				case 17:
					this.secondActorEditor = ((ActorEditor)(target));
					return;
				case 18:
					this.secondContextMenu = ((System.Windows.Controls.ContextMenu)(target));
					return;
				case 19:
					this.bonesExpander = ((System.Windows.Controls.Expander)(target));

					this.bonesExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					this.bonesExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					return;
				case 20:
					this.bonesListView = ((System.Windows.Controls.ListView)(target));

					this.bonesListView.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler((object o, SelectionChangedEventArgs e) =>
                {
                    if (!IsVisible)
                        return;

                    if (bonesListView.SelectedItem is evveTix.Biomech.Editor.BonesExportProfileItem item)
                        GetEditor().MocapContext.Scene.SelectedBone = item.Bones[GetEditor().GetCharacterIndex()];
                });
					return;
				case 21:
					((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler((s, e) =>
					{
						var w_chkb = (System.Windows.Controls.CheckBox)s;
						GetEditor().ToggleCheckAllBones(w_chkb.IsChecked ?? false);
					});
					return;
				case 22:
					this.DisplayExpander = ((System.Windows.Controls.Expander)(target));

					this.DisplayExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					this.DisplayExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					return;
				case 23:
					this.ShowHiddenCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 24:
					this.ShowJointsCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 25:
					this.ShowLabelsCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 26:
					this.MetricsExpander = ((System.Windows.Controls.Expander)(target));

					this.MetricsExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					this.MetricsExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);

					return;
				case 27:
					this.MetricXCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 28:
					this.MetricYCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 29:
					this.MetricZCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 30:
					this.MetricAngleCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
				case 31:
					this.MetricSpeedCheckBox = ((System.Windows.Controls.CheckBox)(target));
					return;
			}
			this.contentLoaded = true;
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnExpandBoneButtonClick);
					break;
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var editorVM = this.DataContext as evveTix.Biomech.Editor.BiomechEditor;

			if (editorVM != null)
			{
				editorVM.PlotDataEvent += OnPlotData;
				editorVM.ProfileLoadedEvent += OnProfileLoaded;
				editorVM.ExportBonesDataToClipboardEvent += ExportBonesDataToClipboard;
				editorVM.ExportBonesDataToFileEvent += ExportBonesData;
			}

			this.RefreshProject();
		}

		private void OnProgress(float w_percent)
		{
			this.UpdateProgress(GetEditor().MocapContext, w_percent);
		}

		private void OnSolverProgress(float progress)
		{
			this.UpdateProgress(GetEditor().MocapContext, progress);
		}
	}

	public sealed class CameraDragLabel4 : System.Windows.Controls.Label
	{
		public SceneViewport Viewport;
		private Brush savedBackground;
		private Point dragStart;
		private SharpDX.Vector3 startTarget;
		private SharpDX.Vector3 startPosition;

		public CameraDragLabel4()
		{
			MouseLeftButtonDown += OnDragStart;
			MouseMove += OnDragMove;
			MouseLeftButtonUp += (sender, e) =>
			{
				this.Background = savedBackground;
				this.ReleaseMouseCapture();
			};
			Cursor = Cursors.SizeAll;
		}

		private void OnDragStart(object sender, MouseButtonEventArgs e)
		{
			dragStart = Mouse.GetPosition(this);
			startTarget = Viewport.DefaultCamera.Target;
			startPosition = Viewport.DefaultCamera.Position;

			this.CaptureMouse();

			this.savedBackground = this.Background;
			this.Background = Brushes.LightGray;
		}

		private void OnDragMove(object sender, MouseEventArgs e)
		{
			if (this.IsMouseCaptured)
			{
				Vector delta = e.GetPosition(this) - dragStart;

				float deltaAngle = (0.1f * (float)delta.X);
				float deltaY = (0.01f * (float)delta.Y);

				//smooth motion
				var w_quater = SharpDX.Quaternion.RotationAxis(SharpDX.Vector3.UnitY, SharpDX.MathUtil.DegreesToRadians(deltaAngle));
				w_quater.Normalize();
				var w_dist = SharpDX.Vector3.Transform(startTarget - startPosition, w_quater);
				w_dist.Y += deltaY;
				Viewport.DefaultCamera.Position = startTarget - w_dist;
				Viewport.DefaultCamera.Target = startTarget;
				Viewport.__n0866cee45a3e4371fbc8fab9();

				Viewport.View = Viewport.DefaultCamera.View;
				Viewport.zrw();
			}
		}
	}
}
