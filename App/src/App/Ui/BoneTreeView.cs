/*
 * Provides WPF pieces for a character-animation viewer: a two-way value converter, a bone picker
 * menu, modal progress and confirm dialogs, a page host and a label that zooms the camera by
 * dragging. The bone menu is rebuilt from the character's bone hierarchy each time it opens and
 * emptied when it closes. Its items track their collapsible hand item's expansion through
 * PropertyChanged. Checking a bone's box lights up one bone highlight at a time. The progress
 * dialog covers the main window, blocks in ShowDialog until the operation's callback or the user
 * closes it, and then tells the operation which of the two happened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace App.Ui {
   /// <summary>
   /// Runs the same conversion in both directions and ignores the converter parameter, so one
   /// instance can serve a two-way binding between compatible types.
   /// </summary>
   public sealed class TypeConvertingConverter : System.Windows.Data.IValueConverter {
      public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
         return ConvertValue(value, targetType, culture);
      }
      public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
         return ConvertValue(value, targetType, culture);
      }
      /// <summary>
      /// A null value passes through unchanged for any target type. Enum targets go through
      /// Enum.ToObject, which takes the underlying number, so a boxed 2 becomes the enum member
      /// whose value is 2. All other targets use Convert.ChangeType with the binding's culture, so
      /// string parsing follows that culture's number format.
      /// </summary>
      private static object ConvertValue(object value, System.Type targetType, System.Globalization.CultureInfo culture) {
         if(value == null) {
            return null;
         }
         if(targetType.IsEnum) {
            return Enum.ToObject(targetType, value);
         }
         return System.Convert.ChangeType(value, targetType, (IFormatProvider)culture);
      }
   }
   /// <summary>
   /// Shows a drop-down menu listing the current character's bones, selects a bone on click, and
   /// highlights the bone whose check box was last checked.
   /// </summary>
   public sealed class BoneTreeView : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
      internal ViewerWindow Host;
      /// <summary>
      /// The one highlight currently switched on, or null; it is switched off and forgotten when
      /// the menu closes.
      /// </summary>
      private BoneHighlight highlightedBone;
      private ContextMenu boneMenu;
      private bool contentLoaded;
      /// <summary>
      /// InitializeComponent must run first, because boneMenu is only assigned when the markup
      /// connects it. A context menu is not part of this control's element tree, so giving it the
      /// control's name scope lets names inside the menu resolve against the control's named
      /// elements.
      /// </summary>
      public BoneTreeView() {
         this.InitializeComponent();
         this.boneMenu.CustomPopupPlacementCallback = new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(this.PlaceMenu);
         System.Windows.Markup.INameScope nameScope = NameScope.GetNameScope((DependencyObject)this);
         NameScope.SetNameScope((DependencyObject)this.boneMenu, nameScope);
      }
      private AnimationDocument GetDocument() {
         return (AnimationDocument)this.DataContext;
      }
      /// <summary>
      /// Places the menu just below the target. If the popup is wider than the target, it is
      /// shifted left so the right edges line up. For example, a 100x20 target and a 150-wide popup
      /// give the point (-50, 20); a 80-wide popup gives (0, 20).
      /// </summary>
      private System.Windows.Controls.Primitives.CustomPopupPlacement[] PlaceMenu(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset) {
         System.Windows.Controls.Primitives.CustomPopupPlacement placement = new System.Windows.Controls.Primitives.CustomPopupPlacement();
         if(popupSize.Width > targetSize.Width) {
            placement.Point = new System.Windows.Point(targetSize.Width - popupSize.Width, targetSize.Height);
         }
         else {
            placement.Point = new System.Windows.Point(0d, targetSize.Height);
         }
         placement.PrimaryAxis = System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal;
         return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { placement };
      }
      /// <summary>
      /// Does nothing while no character is loaded. The selected bone, or the root when nothing is
      /// selected, is used only to reach its character, and the menu is then always filled starting
      /// from that character's root.
      /// </summary>
      private void OnMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
         if(this.GetDocument().Scene.Character3D == null) {
            return;
         }
         evveTix.CharacterAnimation.Bone3D bone = this.GetDocument().Scene.SelectedBone ?? this.GetDocument().Scene.Character3D.Root;
         this.FillMenu(bone.Character);
      }
      private void FillMenu(evveTix.CharacterAnimation.Character3D character) {
         this.AddBoneItems(character.Root, null);
      }
      /// <summary>
      /// Walks the hierarchy depth first, so the menu lists bones in tree order as one flat list.
      /// Only a hand reached with no collapsible ancestor becomes collapsible. Its descendants then
      /// receive it as parent and follow its IsExpanded state. Bones outside any hand get a null
      /// parent and stay visible. A hand nested inside another hand is not collapsible, because
      /// parent is no longer null by then.
      /// </summary>
      private void AddBoneItems(evveTix.CharacterAnimation.Bone3D bone, BoneTreeView.BoneTreeItem parent) {
         bool collapsible = parent == null && IsHand(bone);
         BoneTreeView.BoneTreeItem item = new BoneTreeView.BoneTreeItem(bone, collapsible, parent);
         this.boneMenu.Items.Add((object)item);
         if(collapsible) {
            parent = item;
         }
         foreach(evveTix.CharacterAnimation.Bone3D child in BoneHierarchy.gwl(bone)) {
            this.AddBoneItems(child, parent);
         }
      }
      /// <summary>
      /// Clearing the items here makes the next opening rebuild the list from the character as it
      /// is then. Switching off the highlight means a highlight never outlives the open menu.
      /// </summary>
      private void OnMenuClosed(object sender, System.Windows.RoutedEventArgs e) {
         this.boneMenu.Items.Clear();
         if(this.highlightedBone != null) {
            this.highlightedBone.kgu(false);
            this.highlightedBone = null;
         }
      }
      /// <summary>
      /// The handler is attached to the menu for the routed Click event, so OriginalSource is the
      /// MenuItem that was clicked. Its DataContext is the BoneTreeItem created in AddBoneItems.
      /// </summary>
      private void OnMenuItemClick(object sender, System.Windows.RoutedEventArgs e) {
         this.GetDocument().Scene.SelectedBone = ((BoneTreeView.BoneTreeItem)((MenuItem)e.OriginalSource).DataContext).Bone;
      }
      /// <summary>
      /// The bone comes from the check box's Tag, and avc gives the highlight object for it, which
      /// may be null. Checking the bone that is already highlighted changes nothing. Otherwise the
      /// old highlight is switched off before the new one is switched on, and the animation editor
      /// is invalidated so it redraws with the change.
      /// </summary>
      private void OnBoneChecked(object sender, System.Windows.RoutedEventArgs e) {
         evveTix.CharacterAnimation.Bone3D bone = ((CheckBox)sender).Tag as evveTix.CharacterAnimation.Bone3D;
         BoneHighlight highlight = this.GetDocument().Scene.avc(bone);
         if((object)highlight == (object)this.highlightedBone) {
            return;
         }
         if(this.highlightedBone != null) {
            this.highlightedBone.kgu(false);
         }
         if(highlight != null) {
            highlight.kgu(true);
         }
         this.highlightedBone = highlight;
         this.GetDocument().AnimationEditor.Invalidate();
      }
      /// <summary>
      /// Compares by reference against the character's left and right hand bones.
      /// </summary>
      private static bool IsHand(evveTix.CharacterAnimation.Bone3D bone) {
         if((object)bone == (object)bone.Character.LHand) {
            return true;
         }
         return (object)bone == (object)bone.Character.RHand;
      }
      /// <summary>
      /// Guarded by contentLoaded so the markup is loaded at most once per instance.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void InitializeComponent() {
         if(this.contentLoaded) {
            return;
         }
         this.contentLoaded = true;
         System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053681285), System.UriKind.Relative);
         System.Windows.Application.LoadComponent((object)this, resourceLocator);
      }
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
         // Connection ids come from the compiled markup. Id 1 is the hosting window, and id 2 is
         // the menu, whose open, close and item-click handlers are wired here.
         switch(connectionId) {
            case 1:
               this.Host = (ViewerWindow)target;
               return;
            case 2:
               this.boneMenu = (ContextMenu)target;
               this.boneMenu.Opened += new System.Windows.RoutedEventHandler(this.OnMenuOpened);
               this.boneMenu.Closed += new System.Windows.RoutedEventHandler(this.OnMenuClosed);
               this.boneMenu.AddHandler(MenuItem.ClickEvent, (Delegate)new System.Windows.RoutedEventHandler(this.OnMenuItemClick));
               return;
         }
         this.contentLoaded = true;
      }
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
         // Only connection id 3, a CheckBox created from a template, is handled here. Each such
         // box gets OnBoneChecked on its Checked event.
         if(connectionId != 3) {
            return;
         }
         ((CheckBox)target).Checked += new System.Windows.RoutedEventHandler(this.OnBoneChecked);
      }
      /// <summary>
      /// Binding item for one menu entry. It exposes the bone, whether the entry can collapse its
      /// children, and whether its collapsible ancestor is expanded.
      /// </summary>
      public sealed class BoneTreeItem : System.ComponentModel.INotifyPropertyChanged {
         private readonly evveTix.CharacterAnimation.Bone3D bone;
         private readonly bool canExpand;
         private bool isExpanded;
         private bool isParentItemExpanded;
         private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
         public BoneTreeItem(evveTix.CharacterAnimation.Bone3D bone, bool canExpand, BoneTreeView.BoneTreeItem parent) {
            this.bone = bone;
            this.canExpand = canExpand;
            // The starting visibility is taken from the parent at construction. Items with no
            // parent count as having an expanded parent.
            this.isParentItemExpanded = parent == null || parent.IsExpanded;
            if(parent != null) {
               // The subscription goes straight to the parent's handler field, so the parent keeps
               // this item alive. The property-name check uses the same lookup key that
               // IsExpanded's setter raises with, so only expansion changes of the parent update
               // this item.
               parent.propertyChanged += new System.ComponentModel.PropertyChangedEventHandler((object sender, System.ComponentModel.PropertyChangedEventArgs e) => {
                  string propertyName = e.PropertyName;
                  if(propertyName == null || propertyName != LookupStrings.fys(-1053630550)) {
                     return;
                  }
                  this.IsParentItemExpanded = ((BoneTreeView.BoneTreeItem)sender).IsExpanded;
               });
            }
         }
         public evveTix.CharacterAnimation.Bone3D Bone {
            get {
               return this.bone;
            }
         }
         public bool CanExpand {
            get {
               return this.canExpand;
            }
         }
         public bool IsExpanded {
            get {
               return this.isExpanded;
            }
            set {
               // Raises the notification on every set, even when the value is unchanged, so child
               // items are told each time.
               this.isExpanded = value;
               this.OnPropertyChanged(LookupStrings.fys(-1053630550));
            }
         }
         public bool IsParentItemExpanded {
            get {
               return this.isParentItemExpanded;
            }
            // Only the parent's change handler sets this, and it raises its own notification for
            // the item's bindings.
            private set {
               this.isParentItemExpanded = value;
               this.OnPropertyChanged(LookupStrings.fys(-1053681520));
            }
         }
         /// <summary>
         /// The accessors are synchronized, so adding and removing handlers from different threads
         /// do not lose each other's changes.
         /// </summary>
         public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
               this.propertyChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
               this.propertyChanged -= value;
            }
         }
         private void OnPropertyChanged(string propertyName) {
            // Copying to a local first means a handler removed after the null check cannot turn
            // the call into a null dereference.
            System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
            if(handler != null) {
               handler.Invoke((object)this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
         }
      }
   }
   /// <summary>
   /// Modal overlay window that stays open while an operation runs and is closed either by that
   /// operation's callback or by the user.
   /// </summary>
   public sealed class ProgressDialog : Window, System.Windows.Markup.IComponentConnector {
      internal TextBlock MessageText;
      internal Button DefaultButton;
      private bool contentLoaded;
      /// <summary>
      /// The dialog is owned by the application's main window and sized and placed to cover it, so
      /// a main window must exist. The close handler is registered through idw before the next
      /// operation call and before ShowDialog blocks. Once the dialog closes, idy is checked, and
      /// __na34f9f7c12de8a309c87f61f is called only when it returns false.
      /// </summary>
      internal static void ShowWaitDialog(OperationHost operation, string message) {
         ProgressDialog.DialogHandle handle = new ProgressDialog.DialogHandle();
         Window owner = System.Windows.Application.Current.MainWindow;
         ProgressDialog dialog = new ProgressDialog();
         dialog.Owner = owner;
         dialog.Left = owner.Left;
         dialog.Width = owner.ActualWidth;
         dialog.Top = owner.Top;
         dialog.Height = owner.ActualHeight;
         handle.Dialog = dialog;
         if(!string.IsNullOrEmpty(message)) {
            handle.Dialog.MessageText.Text = message;
         }
         operation.idw(new System.EventHandler(handle.CloseDialog));
         operation.__n83883b9577856e12efac3495();
         handle.Dialog.ShowDialog();
         if(!operation.idy()) {
            operation.__na34f9f7c12de8a309c87f61f();
         }
      }
      /// <summary>
      /// Same layout as the wait dialog. IsClosed starts false and becomes true only when the
      /// operation's callback closes the dialog. So if ShowDialog returns with IsClosed still
      /// false, the dialog was closed another way, and __n1a2b4713324cc3e40195e93b is then called
      /// on the operation.
      /// </summary>
      internal static void ShowProgressDialog(AsyncOperationHost operation, string message) {
         ProgressDialog.ClosableDialogState state = new ProgressDialog.ClosableDialogState();
         Window owner = System.Windows.Application.Current.MainWindow;
         ProgressDialog dialog = new ProgressDialog();
         dialog.Owner = owner;
         dialog.Left = owner.Left;
         dialog.Width = owner.ActualWidth;
         dialog.Top = owner.Top;
         dialog.Height = owner.ActualHeight;
         state.Dialog = dialog;
         if(!string.IsNullOrEmpty(message)) {
            state.Dialog.MessageText.Text = message;
         }
         state.IsClosed = false;
         operation.mfx(new System.EventHandler(state.OnDialogClosed));
         operation.__n118418e6d04c562c0ccb916b();
         state.Dialog.ShowDialog();
         if(!state.IsClosed) {
            operation.__n1a2b4713324cc3e40195e93b();
         }
      }
      /// <summary>
      /// Moves keyboard focus to the default button once the window has loaded, so keys act on it
      /// at once.
      /// </summary>
      private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
         this.DefaultButton.Focus();
      }
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void InitializeComponent() {
         if(this.contentLoaded) {
            return;
         }
         this.contentLoaded = true;
         System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053661603), System.UriKind.Relative);
         System.Windows.Application.LoadComponent((object)this, resourceLocator);
      }
      /// <summary>
      /// Id 1 is the window itself, whose Loaded event is hooked. Ids 2 and 3 are the message text
      /// and the default button.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
         switch(connectionId) {
            case 1:
               ((ProgressDialog)target).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
               return;
            case 2:
               this.MessageText = (TextBlock)target;
               return;
            case 3:
               this.DefaultButton = (Button)target;
               return;
         }
         this.contentLoaded = true;
      }
      /// <summary>
      /// Shared between ShowProgressDialog and the operation's callback. The flag is set before
      /// Close so that, after ShowDialog returns, the caller can tell that the callback closed the
      /// dialog.
      /// </summary>
      private sealed class ClosableDialogState {
         public ProgressDialog Dialog;
         public bool IsClosed;
         public void OnDialogClosed(object sender, System.EventArgs e) {
            this.IsClosed = true;
            this.Dialog.Close();
         }
      }
      /// <summary>
      /// Lets the wait operation's callback close the dialog it was given.
      /// </summary>
      private sealed class DialogHandle {
         public ProgressDialog Dialog;
         public void CloseDialog(object sender, System.EventArgs e) {
            this.Dialog.Close();
         }
      }
   }
   /// <summary>
   /// Page with a fixed index that answers the page-host members with fixed values or by forwarding
   /// them to a resource-backed invoker.
   /// </summary>
   internal sealed class SimplePage : PageBase, System.Windows.Markup.IComponentConnector, IPageHost {
      private readonly int index;
      /// <summary>
      /// Handlers added and removed through the two IPageHost subscription members below.
      /// </summary>
      private System.EventHandler stateChanged;
      private bool contentLoaded;
      public SimplePage(int index) {
         this.index = index;
         this.InitializeComponent();
      }
      /// <summary>
      /// Always reports the default PageState value.
      /// </summary>
      PageState IPageHost.__n8e7214e86604d3936ab9eb78() {
         return default(PageState);
      }
      /// <summary>
      /// Forwards to invoker.ckv with a stream from ResourceAccess, a fixed key string and this
      /// page as the only argument, and casts the result to string.
      /// </summary>
      string IPageHost.__n7b8b54c2bc99ac3735ba68da() {
         Invoker invoker = ResourceAccess.fos();
         System.IO.Stream stream = ResourceAccess.fot();
         object[] args = new object[1];
         args[0] = this;
         return (string)invoker.ckv(stream, "(\"Z)O9heDZ", args, null, null);
      }
      void IPageHost.__nc28804425741e2f98ca434c3() {
      }
      /// <summary>
      /// Same forwarding as the member above, with another key, and the result is cast to
      /// IPageHost.
      /// </summary>
      IPageHost IPageHost.__n2fbf8f446c09d3852cb9d0cf() {
         Invoker invoker = ResourceAccess.fos();
         System.IO.Stream stream = ResourceAccess.fot();
         object[] args = new object[1];
         args[0] = this;
         return (IPageHost)invoker.ckv(stream, "I.'^$9heDZ", args, null, null);
      }
      /// <summary>
      /// Always returns true.
      /// </summary>
      bool IPageHost.__ne1c13f009c0ed944ff008730() {
         return true;
      }
      void IPageHost.__na1aec2f065f897e39acfaa7b(System.EventHandler handler) {
         this.stateChanged += handler;
      }
      void IPageHost.__na51e57cc10e1730d79a7613e(System.EventHandler handler) {
         this.stateChanged -= handler;
      }
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void InitializeComponent() {
         if(this.contentLoaded) {
            return;
         }
         this.contentLoaded = true;
         System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053668053), System.UriKind.Relative);
         System.Windows.Application.LoadComponent((object)this, resourceLocator);
      }
      /// <summary>
      /// The markup connects no named elements here, so every id only marks the content as loaded.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
         this.contentLoaded = true;
      }
   }
   /// <summary>
   /// Label that zooms the scene's default camera toward or away from its target while the mouse is
   /// dragged vertically over it. Scene must be set before the first mouse press.
   /// </summary>
   public sealed class CameraZoomLabel : Label {
      public Scene3D Scene;
      private System.Windows.Media.Brush savedBackground;
      private System.Windows.Point dragStart;
      private Microsoft.Xna.Framework.Vector3 startTarget;
      private Microsoft.Xna.Framework.Vector3 startPosition;
      /// <summary>
      /// Takes a snapshot of the pointer position and the camera's target and position that every
      /// later move is measured from. Capturing the mouse keeps move and up events coming after the
      /// pointer leaves the label. The background is saved and then turned light gray to show that
      /// a drag is in progress.
      /// </summary>
      private void OnZoomMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
         this.dragStart = System.Windows.Input.Mouse.GetPosition((System.Windows.IInputElement)this);
         this.startTarget = this.Scene.DefaultCamera.Target;
         this.startPosition = this.Scene.DefaultCamera.Position;
         this.CaptureMouse();
         this.savedBackground = this.Background;
         this.Background = (System.Windows.Media.Brush)System.Windows.Media.Brushes.LightGray;
      }
      /// <summary>
      /// Restores the saved background and releases capture, which ends the drag because moves are
      /// only acted on while the mouse is captured.
      /// </summary>
      private void OnZoomMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
         this.Background = this.savedBackground;
         this.ReleaseMouseCapture();
      }
      private void OnZoomMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
         if(this.IsMouseCaptured) {
            // The zoom is recomputed from the snapshot taken on mouse down rather than added step
            // by step, so repeated moves do not pile up. For example, dragging 100 px down gives
            // 0.2 and a factor of 1.2, putting the camera 20% farther from the target. Dragging
            // 100 px up gives a factor of 0.8. The factor is kept above 0 so the position never
            // reaches or passes the target.
            System.Windows.Vector delta = e.GetPosition((System.Windows.IInputElement)this) - this.dragStart;
            float zoom = 0.002f * (float)delta.Y;
            // The offset points from the start position to the target. Scaling it and subtracting
            // it from the target moves the camera along its original line of sight, and the target
            // is reset to the snapshot.
            Microsoft.Xna.Framework.Vector3 offset = this.startTarget - this.startPosition;
            offset *= Math.Max(1f + zoom, 0.01f);
            this.Scene.DefaultCamera.Position = this.startTarget - offset;
            this.Scene.DefaultCamera.Target = this.startTarget;
            // After the camera is updated, the scene call runs first, then the camera's View is
            // copied into gio, then gjx is called; this order is kept on every move.
            this.Scene.__nffd119a5fcd65eb9123cbf27();
            this.Scene.gio = this.Scene.DefaultCamera.View;
            this.Scene.gjx();
         }
      }
   }
   /// <summary>
   /// Modal yes-or-no dialog whose OK button sets a true result.
   /// </summary>
   public sealed class ConfirmDialog : Window, System.Windows.Markup.IComponentConnector {
      internal TextBlock TitleText;
      internal Image Icon;
      internal TextBlock MessageText;
      internal Button OkButton;
      internal Button CancelButton;
      private bool contentLoaded;
      /// <summary>
      /// Returns true only when ShowDialog produced true, which happens through OnOkClick. Closing
      /// the window any other way leaves the result false or null, and both give false.
      /// </summary>
      internal static bool ShowConfirm(Window owner, string message) {
         ConfirmDialog dialog = new ConfirmDialog();
         dialog.Owner = owner;
         dialog.MessageText.Text = message;
         bool? result = dialog.ShowDialog();
         return result.GetValueOrDefault() && result.HasValue;
      }
      /// <summary>
      /// Setting DialogResult on a window shown with ShowDialog ends the modal loop, and that
      /// result becomes ShowDialog's return value.
      /// </summary>
      private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
         this.DialogResult = new bool?(true);
         this.Close();
      }
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void InitializeComponent() {
         if(this.contentLoaded) {
            return;
         }
         this.contentLoaded = true;
         System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053662142), System.UriKind.Relative);
         System.Windows.Application.LoadComponent((object)this, resourceLocator);
      }
      [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
         // Ids 1 to 5 map to the title, icon, message, OK and Cancel elements. Only OK gets a
         // click handler here.
         switch(connectionId) {
            case 1:
               this.TitleText = (TextBlock)target;
               return;
            case 2:
               this.Icon = (Image)target;
               return;
            case 3:
               this.MessageText = (TextBlock)target;
               return;
            case 4:
               this.OkButton = (Button)target;
               this.OkButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
               return;
            case 5:
               this.CancelButton = (Button)target;
               return;
         }
         this.contentLoaded = true;
      }
   }

}
