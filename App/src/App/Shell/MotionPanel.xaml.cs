/*
 * Lets the user pick, open, load, save and export a target character for the AnimationViewModel
 * taken from DataContext. It also keeps bone selection in step between the 3D scene and the
 * retargeting descriptor control. Descriptor property changes flow into the scene, and scene
 * property changes flow back into the descriptor while the panel is loaded. After a successful
 * save, load, open, update or export, the current target file is recorded in a recent list with
 * its serialized definition when one is available; the context menu is built from that list.
 * Opening and loading first require a visible enclosing tab, which they select.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.ModelData;
using dorvoVio.MruList;
using zensaNix;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
	public sealed partial class MotionPanel : UserControl
	{
		/// <summary>
		/// Recent targets, capped at 10 entries and keyed by a resource string.
		/// </summary>
		readonly MruCollection<TargetCharacterMruListEntry> recentTargets = new MruCollection<TargetCharacterMruListEntry>(ResourceLookup.GetString(913241821), 10);
		Style panelStyle;

		public MotionPanel()
		{
			InitializeComponent();
			InitializeBindings();
			// The scene subscription is added on Loaded and removed on Unloaded, so a detached
			// panel no longer reacts to scene changes; both steps are skipped in design mode.
			Loaded += (a, b) => {
				if (!ControlHelper.IsInDesignMode(this))
					Target.Scene.PropertyChanged += Scene_PropertyChanged;
			};

			Unloaded += Control_Unloaded;
		}

		void Control_Unloaded(object a, RoutedEventArgs b)
		{
			if (ControlHelper.IsInDesignMode(this))
				return;
			Target.Scene.PropertyChanged -= Scene_PropertyChanged;
		}

		void InitializeBindings()
		{
			// Three descriptor properties drive the scene: the selected source bone name, the
			// highlighted target bone name and the flag that allows target bone changes.
			ControlHelper.AddPropertyValueChangedHandler(TargetDescriptor, RetargetingPanel.SelectedSourceBoneNameProperty, (a, b) => {
				String name = TargetDescriptor.SelectedSourceBoneName;
				Character3D character = Target.Scene.Character3D;
				EmitTargetBoneSelectionChanged(character, name);
			});
			ControlHelper.AddPropertyValueChangedHandler(TargetDescriptor, RetargetingPanel.HighlightedTargetBoneNameProperty, (a, b) => {
				Bone3D bone = null;
				String name = TargetDescriptor.HighlightedTargetBoneName;
				// A null name or a missing target character leaves bone null, which clears the
				// highlight.
				if (name != null) {
					if (Target.Scene.TargetCharacter3D != null)
						bone = Target.Scene.TargetCharacter3D[name];
				}
				Target.Scene.SetHighlightedObject(bone, false);
			});
			ControlHelper.AddPropertyValueChangedHandler(TargetDescriptor, RetargetingPanel.CanChangeTargetBoneProperty, (a, b) => {
				// Only the change to true toggles the owning MainWindow's bone fixer mode; a
				// change to false does nothing.
				if (TargetDescriptor.CanChangeTargetBone) {
					var toggler = Window.GetWindow(this) as MainWindow;
					if (toggler != null)
						toggler.ToggleBoneFixerModeAndUpdateCharacter();

				}
			});
		}

		public Style PanelStyle
		{
			get { return panelStyle; }
			set { panelStyle = value; }
		}

		AnimationViewModel Target
		{
			get { return (AnimationViewModel)DataContext; }
		}

		Window Owner
		{
			get { return Window.GetWindow(this); }
		}

		/// <summary>
		/// Does nothing while hidden or without a character. Otherwise a name selects that bone
		/// through the character indexer, and a null name clears the selection.
		/// </summary>
		void EmitTargetBoneSelectionChanged(Character3D a, String b)
		{
			if (!IsVisible)
				return;
			if (a != null) {
				if (b != null) {
					var bone = a[b];
					Target.Scene.SelectedBone = bone;
				}
				else
					Target.Scene.SelectedBone = null;
			}
		}

		/// <summary>
		/// A selected bone on the source character sets the source name. One on the target
		/// character sets the target name only when target bone changes are allowed, and other
		/// bones are ignored. The expander opens when a target character exists and closes when it
		/// is removed.
		/// </summary>
		void Scene_PropertyChanged(object a, PropertyChangedEventArgs b)
		{

			String g = b.PropertyName;
			switch (g) {
				case "SelectedBone":
				{
					var bone = Target.Scene.SelectedBone;
					if (bone != null) {
						if (bone.Character == Target.Scene.Character3D)
							TargetDescriptor.SelectedSourceBoneName = bone.Name;
						else if (bone.Character == Target.Scene.TargetCharacter3D && TargetDescriptor.CanChangeTargetBone)
							TargetDescriptor.SelectedTargetBoneName = bone.Name;
					}
					break;
				}
				case "TargetCharacter3D":
					TargetCharacterExpander.IsExpanded = Target.Scene.TargetCharacter3D != null;
					break;
			}
		}

		void SaveTargetDescriptorAs(object a, RoutedEventArgs b)
		{
			String nameSuggestion = null;
			Boolean? showResult;
			String fileName;
			// The result and the chosen name are copied out before the using block disposes the
			// dialog.
			using (var sf = FileSaveDialog.Create<FileType>(Constants.MotionProfileFileTypes, "Save Character Definition")) {
				String targetFileName = Target.TargetCharacterDescriptor.Name;
				// The descriptor name, or a default if it is null, loses its extension and gets
				// the motion profile extension.
				nameSuggestion = targetFileName ?? "New Target Character";
				nameSuggestion = Path.GetFileNameWithoutExtension(nameSuggestion);
				sf.FileName = Constants.MotionProfileExtension.SetExtension(nameSuggestion);
				var show = sf.Show(Owner);
				showResult = show;

				fileName = sf.FileName;
			}

			// Only a confirmed dialog saves; a false or null result does nothing.
			if (showResult == true) {
				try {
					Target.SaveTargetCharacter(fileName);
					EmitTargetBoneSelectionChanged();
				}
				catch (Exception err) {
					String msg = $"Error saving '{fileName}':{Environment.NewLine}{err.Message}";
					Dialogs.ShowErrorFmt(Owner, ResourceLookup.GetString(913258379), msg);
				}
			}
		}

		public void LoadMotion(String a)
		{
			// Beeps and stops if the panel's tab cannot be focused. A load failure is reported and
			// skips the recent-list update.
			if (!FocusTargetCharacter())
				return;
			try {
				Target.LoadTargetCharacterDefinition(a);
			}
			catch (Exception err) {
				String msg = $"Error loading '{a}':{Environment.NewLine}{err.Message}";
				Dialogs.ShowErrorFmt(Owner, "Load Target Character Definition", msg);
				return;
			}
			EmitTargetBoneSelectionChanged();
		}

		void TargetCharacterExpander_Checked(object sender, RoutedEventArgs e)
		{
			if (Target != null)
				Target.SideBySideEnabled = sideBySideRadio.IsChecked ?? false;
		}

		/// <summary>
		/// The menu is rebuilt on every open. Recent files come first, with a header and a trailing
		/// separator when any exist. Seven fixed entries are then inserted at indices 0 to 6 above
		/// them, and Open... goes last. For two files the order is Male, Generic, Female, Robot,
		/// Alien, Chimera, Ethnic, header, file, file, separator, Open....
		/// </summary>
		void PopulateTargetCharacterMruMenuItems(ItemCollection a)
		{
			a.Clear();
			recentTargets.PopulateMenu(a, AddMruExistingFile, Int32.MaxValue);
			if (a.Count > 0) {
				a.Insert(0, new MenuItem { Header = "Recent Files", Style = PanelStyle });
				a.Add(new Separator());
			}
			var cc = new DelegateCommand(CreateCharacter, null);
			a.Insert(0, new MenuItem { Header = "Male", Command = cc, CommandParameter = CharacterDescriptor.MalePlaceholder });
			a.Insert(1, new MenuItem { Header = "Generic", Style = PanelStyle });
			a.Insert(2, new MenuItem { Header = "Female", Command = cc, CommandParameter = CharacterDescriptor.FemalePlaceholder });
			a.Insert(3, new MenuItem { Header = "Robot", Command = cc, CommandParameter = CharacterDescriptor.Robot });
			a.Insert(4, new MenuItem { Header = "Alien", Command = cc, CommandParameter = CharacterDescriptor.Alien });
			a.Insert(5, new MenuItem { Header = "Chimera", Command = cc, CommandParameter = CharacterDescriptor.Chimera });
			a.Insert(6, new MenuItem { Header = "Ethnic", Command = cc, CommandParameter = CharacterDescriptor.Ethnic });

			var mi = new MenuItem { Header = @"Open...", Command = MainWindow.OpenCommand };
			a.Add(mi);
		}

		void CreateCharacter(Object a)
		{
			// The parameter must be one of the CharacterDescriptor values set on the menu items,
			// or the cast throws.
			CharacterDescriptor t = (CharacterDescriptor)a;
			Target.LoadTargetCharacter(t);
		}

		public void OnContextMenuOpened(object a, RoutedEventArgs b)
		{
			var items = ((ItemsControl)a).Items;
			PopulateTargetCharacterMruMenuItems(items);
		}

		void AddMruExistingFile(TargetCharacterMruListEntry a)
		{
			// The stored definition text is passed along so that it is applied again after the
			// file opens.
			OpenMotion(a.FilePath, a.MotionProfileData);
		}

		public void OnOpenClick(object a, RoutedEventArgs b)
		{
			String filePath;
			Boolean? showResult;
			using (var of = FileOpenDialog.Create<FileType>(AppFileTypes.TargetCharacterFiles, "Open Control Character File")) {
				var show = of.Show(Owner);
				showResult = show;
				filePath = of.FileName;

			}

			// A confirmed choice opens the file with no stored definition.
			if (showResult == true)
				OpenMotion(filePath, null);
		}

		void OnLoadClick(object a, RoutedEventArgs b)
		{
			String filePath;
			Boolean? showResult;
			using (var of = FileOpenDialog.Create<FileType>(Constants.MotionProfileFileTypes, ResourceLookup.GetString(913238361))) {
				var show = of.Show(Owner);
				showResult = show;
				filePath = of.FileName;
			}

			if (showResult == true)
				LoadMotion(filePath);
		}

		void OnDescriptorChanged(object a, EventArgs b)
		{
			// Ignored until a project exists.
			if (Target.Project != null) {
				Target.UpdateTargetCharacter();
				EmitTargetBoneSelectionChanged();
			}
		}

		public void OpenMotion(String a, String b)
		{
			if (!FocusTargetCharacter())
				return;

			// The order is: forget the last bone type, load the character from the path, apply the
			// definition text if it is non-empty, then run head detection unless auto-play is
			// suppressed.
			Target.ForgetLastTargetBoneType();
			try {
				var z = CharacterDescriptor.Create(a);
				Target.LoadTargetCharacter(z);
				if (!String.IsNullOrEmpty(b))
					Target.LoadTargetCharacterDefinition(new StringReader(b));
				if (Target.SupressAutoPlay == false)
					Target.FireAutoHeadDetection(false);
			}
			catch (Exception err) {
				// A path that fails is dropped from the recent list before the error is shown.
				recentTargets.Remove(a);
				string msg = $"Error loading '{a}':{Environment.NewLine}{err.Message}";
				Dialogs.ShowErrorFmt(Owner, "Load Target Character Definition", msg);
				return;
			}
			EmitTargetBoneSelectionChanged();
		}

		/// <summary>
		/// Records the target only while its descriptor is in use. The definition text is stored
		/// only when StoreTargetCharacterDef reports data; otherwise it is null, and reopening
		/// loads the bare file.
		/// </summary>
		void EmitTargetBoneSelectionChanged()
		{
			CharacterDescriptor t = Target.TargetCharacterDescriptor;
			if (!t.InUse)
				return;
			var sw = new StringWriter();
			Boolean dataAvailable = Target.StoreTargetCharacterDef(sw);
			var selChanged = new TargetCharacterMruListEntry() {
				FilePath = t.FilePath,
				MotionProfileData = dataAvailable ? sw.ToString() : null
			};
			recentTargets.Add(selChanged);
		}

		public void ExportAnimation(TimelineClip a)
		{
			// Beeps and stops when there is no view model or the project cannot export.
			if (Target == null || !Target.ProjectDescriptor.CanExport)
			{
				Console.Beep();
				return;
			}
			var sf = CreateExportAnimationSaveFileControl(a);
			try {
				// The command asks the lambda for a file name, which is null unless the dialog is
				// confirmed, and asks the settings callback whether to proceed.
				Target.ExportAnimationCommand.Execute(a, () => {
					Boolean? z = sf.Show(Owner);
					if (z != true)
						return null;
					String fileName = sf.FileName;
					return fileName;
				}, ExportAnimationExportSettingsForTargetCharacterAnimationExport)
					;
				EmitTargetBoneSelectionChanged();
			}
			catch (Exception err) {
				String msg = $"Error exporting '{sf.FileName}':{Environment.NewLine}{err.Message}";
				Dialogs.ShowErrorFmt(Owner, "Export Target Animation", msg);
			}
		}

		/// <summary>
		/// Shows the options dialog around a settings control. The settings go back into a only on
		/// OK, and the return value tells the caller whether OK was pressed.
		/// </summary>
		bool ExportAnimationExportSettingsForTargetCharacterAnimationExport(AnimationExportSettings a)
		{
			var theExportSettings_Export = a.CreateSettingsControl();
			var dlg = new ExportPoseOnlyOptions();
			dlg.SetSettingsControl(theExportSettings_Export);
			dlg.Owner = Owner;
			var okCancel = dlg.ShowDialog();
			bool hitOK = okCancel == true;
			if (hitOK)
				a.ApplySettings(theExportSettings_Export);
			return hitOK;
		}

		FileSaveDialog CreateExportAnimationSaveFileControl(TimelineClip a)
		{
			String filter = ResourceLookup.GetString(913238139);
			String extension = Target.GetExportExtension();
			var sf = new FileSaveDialog();
			sf.Title = "Select Export File";
			sf.SetFilter(filter);
			sf.SetDefaultExtension(extension);
			sf.FileName = Target.MakeAnimationExportFileName(a) + ResourceLookup.GetString(913292445) + extension;
			// The filter lists description and pattern pairs separated by pipes, so patterns sit
			// at odd indices and FilterIndex counts from 1. With four parts, i=0 checks filters[1]
			// and i=1 checks filters[3]; a match at filters[3] gives FilterIndex 2. If nothing
			// matches, the default stays.
			String[] filters = filter.Split('|');
			for (int i = 0; i * 2 + 1 < filters.Length; ++i) {
				if (filters[i * 2 + 1].EndsWith(ResourceLookup.GetString(913292445) + extension, StringComparison.InvariantCultureIgnoreCase)) {
					sf.FilterIndex = i + 1;
					break;
				}
			}

			return sf;
		}

		Boolean FocusTargetCharacter()
		{
			DependencyObject owner = this;
			TabItem tabItem = null;
			// Climbs logical parents until the first TabItem or the root.
			while (tabItem == null && owner != null) {
				owner = LogicalTreeHelper.GetParent(owner);
				tabItem = owner as TabItem;
			}

			// If there is no tab or it is not visible, the method beeps and returns false;
			// otherwise it selects the tab.
			if (tabItem == null || tabItem.Visibility != Visibility.Visible) {
				Console.Beep();
				return false;
			}
			tabItem.IsSelected = true;
			return true;
		}
	}
}
