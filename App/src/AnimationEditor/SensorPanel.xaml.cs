/*
 * Code-behind for two panels that act on a MocapSession taken from DataContext. SensorPanel routes
 * three commands that reposition a gyro sensor relative to the current scene camera or reattach
 * its viewing point, and it refreshes scene transforms after edits or display changes.
 * BoneTreePanel rebuilds a flat context menu of a character's bones on each opening, where only
 * top-level hand bones can expand over their descendants. Its checkboxes flag one bone overlay as
 * local sensor, and closing the menu clears that flag. Each BoneItem tracks its own expand state
 * and follows its parent's IsExpanded through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;


namespace AnimationEditor
{
   
    public sealed partial class SensorPanel : UserControl
    {
        /// <summary>
        /// Casts DataContext on each access, so it is null while no context is set.
        /// </summary>
        MocapSession Session => (MocapSession)DataContext;

        /// <summary>
        /// Exposed for bindings that hide elements by collapsing them, so they take no layout
        /// space.
        /// </summary>
        public System.Windows.Visibility HiddenVisibility => System.Windows.Visibility.Collapsed;

        private readonly RoutedCommand MoveCharacterToSensorCommand;
        private readonly RoutedCommand MoveSensorToCharacterCommand;
        private readonly RoutedCommand AttachViewingPointToPivotCommand;

        /// <summary>
        /// Creates a command and binds it to the handler in this control's CommandBindings. Because
        /// the command fields are readonly, they can be passed here as out arguments only from a
        /// constructor.
        /// </summary>
        void RegisterCommand(out RoutedCommand commandToCreate,ExecutedRoutedEventHandler exeecuteHandler)
        {
            commandToCreate = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(commandToCreate, exeecuteHandler));
        }


        /// <summary>
        /// AttachCommand exposes the move-character-to-sensor command, and ResetViewCommand exposes
        /// the reattach command.
        /// </summary>
        public ICommand AttachCommand { get { return MoveCharacterToSensorCommand; } }
        public ICommand MoveSensorToCharacterCommand1 { get { return MoveSensorToCharacterCommand; } }
        public ICommand ResetViewCommand { get { return AttachViewingPointToPivotCommand; } }
     
        /// <summary>
        /// Expects a GyroSensor as the command parameter and asks it to move to the current
        /// camera's position. On success the scene transforms are refreshed; on failure a message
        /// box is shown.
        /// </summary>
        void MoveCharacterToSensorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GyroSensor g = (GyroSensor)e.Parameter;
            Camera currcam = Session.Scene.Cameras[Session.Scene.CurrentCameraIndex];
            bool b = g.MoveToSpecificCoordinate(currcam.Position);
            if (b)
            {
                Session.Scene.RefreshTransform();
            }
            else
            {
                MessageBoxHelper.Show(System.Windows.Window.GetWindow(this), StringTable.SensorPositioning, StringTable.MoveCharacterToCameraFailed);
            }
        }

        private void MoveSensorToCharacterCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Refuses, with a message, when the current mocap frame's rotations match the
            // character's T-pose apart from translation.
            if (evveTix.CharacterAnimation.Pose3D.IsSamePoseExcludingTranslation(Session.CurrentMocapFrame.EulerLocalRotations, Session.Character3D.TPose))
            {
                MessageBoxHelper.Show(System.Windows.Window.GetWindow(this), StringTable.SensorPositioning, StringTable.MoveCameraToCharacterFailedDueToTPose);
                return;
            }
            GyroSensor g = (GyroSensor)e.Parameter;
            Camera currcam = Session.Scene.Cameras[Session.Scene.CurrentCameraIndex];
            bool b = g.MoveToSpecificPosition(currcam.Position);
            if (b)
            {
                Session.Scene.RefreshTransform();
            }
            else
            {
                MessageBoxHelper.Show(System.Windows.Window.GetWindow(this), StringTable.SensorPositioning, StringTable.MoveCameraToCharacterFailed);
            }
        }

        private void AttachViewingPointToPivotCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GyroSensor g = (GyroSensor)e.Parameter;
            // Reattaches only a sensor that is both matched to world and attached, then refreshes
            // its live window. Every other case just beeps.
            if (g.IsMatchedToWorld)
            {
                if (g.IsAttached)
                {
                    g.ReattachViewingPointToPivot();
                    Session.RefreshLiveSensorWindow(g);
                    return;
                }
            }
            Console.Beep();
        }

        private void ComboCharacter3D_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection, color and display-option changes all just force the scene to recompute
            // transforms so the view reflects them.
            Session.Scene.RefreshTransform();
        }

        private void ColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            Session.Scene.RefreshTransform();
        }

        private void ComboAvaliableBones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Session.Scene.RefreshTransform();
        }

        private void DisplayOptionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            Session.Scene.RefreshTransform();
        }
    }

    public sealed partial class BoneTreePanel : UserControl
    {
        public BoneTreePanel()
        {
            InitializeComponent();
            MenuBoneTest.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceBoneMenu);
            INameScope nameScope = NameScope.GetNameScope(this);
            // The menu gets this control's name scope so that names registered in the control
            // resolve inside the popup menu too.
            NameScope.SetNameScope(MenuBoneTest, nameScope);
        }

        MocapSession Session => (MocapSession)DataContext;

        CustomPopupPlacement[] PlaceBoneMenu(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement = new CustomPopupPlacement();
            // Anchors the popup below the target, shifting it left when it is wider so the right
            // edges align. For a target 100 wide and a popup 150 wide, the point is (-50, target
            // height).
            placement.Point = popupSize.Width > targetSize.Width
                ? new Point(targetSize.Width - popupSize.Width, targetSize.Height)
                : new Point(0, targetSize.Height);
            placement.PrimaryAxis = PopupPrimaryAxis.Horizontal;
            return new CustomPopupPlacement[] { placement };
        }

        #region boneTreeMenu 
        private void BoneContextMenuTest_Opened(object sender, RoutedEventArgs e)
        {
            // With no character nothing is built. Otherwise the tree comes from the selected
            // bone's character, using the root when no bone is selected.
            if (Session.Scene.Character3D == null) return;
            Bone3D selectedBone = Session.Scene.SelectedBone == null ? Session.Scene.Character3D.Root : Session.Scene.SelectedBone;
            CreateBoneMenuTree(selectedBone.Character);
        }

        private void BoneContextMenuTest_Closed(object sender, RoutedEventArgs e)
        {
            // Items are rebuilt on every opening, so they are cleared here. The local-sensor flag
            // set by a checkbox is also turned off so it doesn't outlive the menu.
            MenuBoneTest.Items.Clear();
            if (lastAttachedBone != null)
            {
                lastAttachedBone.IsLocalSensor(false);
                lastAttachedBone = null;
            }
        }

        private void BoneContextMenuTest_Click(object sender, RoutedEventArgs e)
        {
            // The clicked MenuItem's DataContext is the BoneItem generated for it, and that item's
            // bone becomes the scene's selected bone.
            Session.Scene.SelectedBone = ((BoneItem)((MenuItem)e.OriginalSource).DataContext).Bone;
        }
        void CreateBoneMenuTree(Character3D character)
        {
            CreateBoneMenuTree(character.Root, null);
        }
        void CreateBoneMenuTree(Bone3D bone, BoneItem parent)
        {
            // A bone is expandable only if it is a hand and has no expandable ancestor. It then
            // becomes the parent of all its descendants, which follow its IsExpanded; other bones
            // pass on the parent they received.
            bool canExpand = (parent == null && TestIfBoneCanBeAttached(bone));
            BoneItem myBoneMenuItem = new BoneItem(bone, canExpand, parent);
            MenuBoneTest.Items.Add(myBoneMenuItem);
            if (canExpand) parent = myBoneMenuItem;
            // Walks depth-first in pre-order, so each bone lands in the flat item list directly
            // before its descendants.
            foreach (Bone3D child in BoneHierarchy.GetChildren(bone))
            {
                CreateBoneMenuTree(child, parent);
            }
        }

        static bool TestIfBoneCanBeAttached(Bone3D bone)
        {
            if (bone == bone.Character.LHand || bone == bone.Character.RHand)
                return true;
            return false;
        }

        /// <summary>
        /// The overlay currently flagged as local sensor by a checkbox, or null. This code unflags
        /// the old one before flagging another, keeping at most one flagged.
        /// </summary>
        BoneOverlay lastAttachedBone;

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Tag is expected to hold the bone. The scene's overlay for it may be null, and only a
            // change swaps the flag and invalidates the animation editor.
            Bone3D bone = ((CheckBox)sender).Tag as Bone3D;
            BoneOverlay attached = Session.Scene.BoneWithSensor(bone);
            if (attached != lastAttachedBone)
            {
                if (lastAttachedBone != null) lastAttachedBone.IsLocalSensor(false);
                if (attached != null) attached.IsLocalSensor(true);
                lastAttachedBone = attached;
                Session.AnimationEditor.Invalidate();
            }
        }
        #endregion 

        #region TreeViewItem
        public sealed class BoneItem : INotifyPropertyChanged
        {
            readonly Bone3D bone;
            readonly bool canExpand;
            bool isExpanded;
            bool isParentItemExpanded;

            public BoneItem(Bone3D bone,bool canExpand,BoneItem parent)
            {
                this.bone = bone;
                this.canExpand = canExpand;
                // Top-level items count as having an expanded parent. Child items start from the
                // parent's current state and then stay in step through its PropertyChanged.
                isParentItemExpanded = (parent == null ? true : parent.IsExpanded);
                if(parent!=null) parent.PropertyChanged += new PropertyChangedEventHandler(parent_PropertyChanged);
            }

            void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only IsExpanded changes on the parent are mirrored.
                if (e.PropertyName == "IsExpanded") IsParentItemExpanded = ((BoneItem)sender).IsExpanded;
            }

            public Bone3D Bone { get { return bone; } }

            public bool CanExpand { get { return canExpand; } }

            public bool IsExpanded
            {
                get { return isExpanded; }
                // Raises the change event on every set, even when the value is unchanged.
                set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
            }
            public bool IsParentItemExpanded
            {
                get { return isParentItemExpanded; }
                private set { isParentItemExpanded = value; OnPropertyChanged("IsParentItemExpanded"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChanged(string propertyName)
            {
                // Copying the delegate to a local means a handler removed between the null check
                // and the call can't cause a null invocation.
                PropertyChangedEventHandler thisPropertyChanged = PropertyChanged;
                if (thisPropertyChanged != null)
                    thisPropertyChanged (this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
    


}
