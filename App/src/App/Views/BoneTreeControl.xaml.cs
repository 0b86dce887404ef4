/*
 * Fills a context menu with one item per bone of the view model's scene character, rebuilding it
 * on every open and clearing it on close. While the menu is open, checking a bone's check box
 * makes that bone the character's selection as a preview. The menu's Tag holds the bone to select
 * when the menu closes: the selection from before opening, or the bone of a clicked item.
 * Top-level hand bones become expandable items, and the items beneath them follow their IsExpanded
 * through BoneTreeItem.
 */
namespace App.Views;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.Hint;

public sealed class BoneTreeControl : UserControl, IComponentConnector, IStyleConnector {
  private CheckBox checkedBox;
  internal BoneViewerWindow ownerWindow;
  private ContextMenu boneMenu;
  private bool contentLoaded;

  public BoneTreeControl() {
    InitializeComponent();
    // Replaces the default placement with PlacePopup so the menu drops below its target.
    boneMenu.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(this.PlacePopup);
    // The menu is shown in a popup outside this control's visual tree, so it is given this
    // control's name scope for names used inside it to resolve.
    INameScope nameScopeForPopup = NameScope.GetNameScope(this);
    NameScope.SetNameScope(this.boneMenu, nameScopeForPopup);
  }

  private ni GetViewModel() => (ni) this.DataContext;

  private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset) {
    CustomPopupPlacement[] placements = new CustomPopupPlacement[1];
    CustomPopupPlacement customPopupPlacement1 = new CustomPopupPlacement();
    // If the popup is wider it shifts left so the right edges line up, e.g. popup 200 and target
    // 120 give x = -80; otherwise it starts at the target's left edge. Either way y is the
    // target's height, just below it.
    customPopupPlacement1.Point = popupSize.Width > targetSize.Width ? new Point(targetSize.Width - popupSize.Width, targetSize.Height) : new Point(0.0, targetSize.Height);
    customPopupPlacement1.PrimaryAxis = PopupPrimaryAxis.Horizontal;
    placements[0] = customPopupPlacement1;
    return placements;
  }

  private void OnMenuOpened(object sender, RoutedEventArgs rea) {
    evveTix.CharacterAnimation.Character3D character3D = this.GetViewModel().Scene.Character3D;
    if (character3D == null) return;
    // Keeps the selection from before opening so RestoreSelection can put it back on close.
    boneMenu.Tag = (object) character3D.Selection;
    this.FillMenu(character3D);
  }

  /// <summary>
  /// Items are added depth-first from the root, so children follow their parent in the flat menu.
  /// </summary>
  private void FillMenu(Character3D character) => this.AddBoneItems(character.Root, (BoneTreeItem) null);

  private void AddBoneItems(Bone3D bone, BoneTreeControl.BoneTreeItem parent) {
    // Only a hand with no expandable ancestor becomes expandable, so a hand found beneath one is
    // listed as a plain item.
    bool flag = parent == null && IsHand(bone);
    BoneTreeItem parent1 = new BoneTreeItem(bone, flag, parent);
    boneMenu.Items.Add((object) parent1);
    // Descendants of a hand link to its item; for other bones the incoming parent passes down
    // unchanged.
    if (flag) parent = parent1;
    foreach (Bone3D child in BoneHierarchy.bqd(bone))
      this.AddBoneItems(child, parent);
  }

  private void OnMenuClosed(object sender, RoutedEventArgs args) {
    // Must run before the Tag is cleared, or the selection would be set to null.
    this.RestoreSelection();
    boneMenu.Items.Clear();
    boneMenu.Tag = (object) null;
    this.checkedBox = (CheckBox) null;
  }

  /// <summary>
  /// Replacing the Tag commits the clicked bone, which RestoreSelection applies when the menu
  /// closes.
  /// </summary>
  private void OnMenuItemClick(object sender, RoutedEventArgs args) => boneMenu.Tag = (object) ((BoneTreeControl.BoneTreeItem) ((MenuItem) args.OriginalSource).DataContext).Bone;

  private void OnBoneChecked(object o, RoutedEventArgs args) {
    CheckBox checkBox = (CheckBox) o;
    Bone3D selector = checkBox.Tag as Bone3D;
    // The Tag of each check box holds its bone; checking it previews that bone as the selection.
    if (this.GetViewModel().Scene.Character3D is Character3D character3D) character3D.Selection = selector;
    this.checkedBox = checkBox;
  }

  private void OnBoneUnchecked(object o, RoutedEventArgs args) {
    CheckBox checkBox = (CheckBox) o;
    if (checkBox == this.checkedBox) this.checkedBox = (CheckBox) null;
    // Deferred through the dispatcher, so a Checked event handled before it runs can set
    // checkedBox and stop the revert.
    this.Dispatcher.BeginInvoke((Delegate) new Action(this.RestoreSelectionIfNoneChecked));
  }

  private void RestoreSelectionIfNoneChecked() {
    // Once the menu is closed, OnMenuClosed has already restored the selection.
    if (this.boneMenu.IsOpen && this.checkedBox == null)
      this.RestoreSelection();
  }

  private void RestoreSelection() {
    if (this.GetViewModel().Scene.Character3D == null) return;
    this.GetViewModel().Scene.Character3D.Selection = this.boneMenu.Tag as Bone3D;
  }

  private static bool IsHand(Bone3D bone) => bone == bone.Character.LHand || bone == bone.Character.RHand;

  [DebuggerNonUserCode]
  public void InitializeComponent() {
    if (this.contentLoaded)
      return;
    this.contentLoaded = true;
    Uri uri = new Uri(StringLookup.egg(-977205150), UriKind.Relative);
    Application.LoadComponent((object) this, uri);
  }

  [DebuggerNonUserCode]
  [EditorBrowsable(EditorBrowsableState.Never)]
  void IComponentConnector.Connect(int num, object target) {
    // Ids match elements in the markup: 1 sets ownerWindow, 2 is the bone menu, and any other id
    // marks the content as loaded.
    switch (num) {
      case 1:
        this.ownerWindow = (BoneViewerWindow) target;
        break;
      case 2:
        this.boneMenu = (ContextMenu) target;
        this.boneMenu.Opened += new RoutedEventHandler(this.OnMenuOpened);
        this.boneMenu.Closed += new RoutedEventHandler(this.OnMenuClosed);
        // One handler on the menu catches Click events bubbling up from every generated item.
        this.boneMenu.AddHandler(MenuItem.ClickEvent, (Delegate) new RoutedEventHandler(this.OnMenuItemClick));
        break;
      default:
        this.contentLoaded = true;
        break;
    }
  }

  [DebuggerNonUserCode]
  [EditorBrowsable(EditorBrowsableState.Never)]
  void IStyleConnector.Connect(int connectionId, object target) {
    // Id 3 is the check box in the item style, and each generated item's check box is wired here.
    if (connectionId != 3)
      return;
    ((CheckBox) target).Checked += new RoutedEventHandler(this.OnBoneChecked);
    ((CheckBox) target).Unchecked += new RoutedEventHandler(this.OnBoneUnchecked);
  }

  public sealed class BoneTreeItem : INotifyPropertyChanged {
    private readonly Bone3D bone;
    private readonly bool canExpand;
    private bool isExpanded;
    private bool isParentItemExpanded;
    private PropertyChangedEventHandler propertyChanged;

    public BoneTreeItem(Bone3D bone, bool canExpand, BoneTreeItem parent) {
      this.bone = bone;
      this.canExpand = canExpand;
      // An item with no parent counts as visible from the start.
      this.isParentItemExpanded = parent == null || parent.IsExpanded;
      if (parent == null) return;
      // The parent's delegate keeps a reference to this child until both are released, after the
      // menu is cleared.
      parent.propertyChanged += new PropertyChangedEventHandler(this.OnParentPropertyChanged);
    }

    public Bone3D Bone => this.bone;

    public bool CanExpand => this.canExpand;

    public bool IsExpanded {
      get => this.isExpanded;
      set {
        this.isExpanded = value;
        this.OnPropertyChanged("IsExpanded");
      }
    }

    public bool IsParentItemExpanded {
      get => this.isParentItemExpanded;
      private set {
        this.isParentItemExpanded = value;
        this.OnPropertyChanged("IsParentItemExpanded");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged {
      [MethodImpl(MethodImplOptions.Synchronized)] add => this.propertyChanged += value;
      [MethodImpl(MethodImplOptions.Synchronized)] remove => this.propertyChanged -= value;
    }

    private void OnPropertyChanged(string propertyName) {
      // The handler is copied to a local first, so a removal after the null check cannot leave it
      // null when it is invoked.
      PropertyChangedEventHandler propertyChanged = this.propertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
    }

    private void OnParentPropertyChanged(object o, PropertyChangedEventArgs property) {
      switch (property.PropertyName) {
        case "IsExpanded":
          break;
        default:
          return;
      }
      // Only IsExpanded changes are copied from the parent into IsParentItemExpanded.
      this.IsParentItemExpanded = ((BoneTreeItem) o).IsExpanded;
    }
  }
}
