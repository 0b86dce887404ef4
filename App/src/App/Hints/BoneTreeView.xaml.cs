/*
 * Builds a bone-picking menu for the scene's character each time the menu opens, and tears it down
 * when it closes. Opening walks the character's skeleton depth-first from its root and adds one
 * BoneItem per bone to BoneMenu as a flat list. A hand can expand only when no expandable item
 * lies above it, and every bone below it is tied to it, so the hand item's expansion state reaches
 * them through PropertyChanged. Checking a bone passes true to grc on the scene's node for that
 * bone and false to the previously tracked node. Clicking an item makes its bone the scene's
 * selected bone.
 */
namespace App.Hints {

/// <summary>
/// Interaction logic for BoneTreeView.xaml
/// </summary>
public sealed partial class BoneTreeView : System.Windows.Controls.UserControl {

    /// <summary>
    /// Node that OnBoneChecked last passed true to grc. It is reset with grc(false) when another
    /// bone is checked or the menu closes, so this code keeps at most one node in that state.
    /// </summary>
    private BoneNode highlightedNode;
    
    public BoneTreeView() {
        this.InitializeComponent();
        
        // The menu is placed by PlaceMenu instead of a built-in placement.
        BoneMenu.CustomPopupPlacementCallback = new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(PlaceMenu);
        // The menu lives in its own popup outside this control's tree, so it is given this
        // control's name scope to let names declared here resolve from inside it.
        System.Windows.Markup.INameScope nameScope = System.Windows.NameScope.GetNameScope(this);
        System.Windows.NameScope.SetNameScope(BoneMenu, nameScope);
    }

    /// <summary>
    /// Casts the DataContext to EditorViewModel, so a non-null DataContext of any other type throws
    /// here.
    /// </summary>
    private EditorViewModel GetViewModel() {
        return (EditorViewModel)DataContext;
    }

    private System.Windows.Controls.Primitives.CustomPopupPlacement[] PlaceMenu(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset) {
        System.Windows.Controls.Primitives.CustomPopupPlacement[] res = new System.Windows.Controls.Primitives.CustomPopupPlacement[1];
        var p = new System.Windows.Controls.Primitives.CustomPopupPlacement();
        // Example: a 150-wide menu under a 100-wide target gets x = -50, so its right edge lines
        // up with the target's right edge. A menu no wider than the target starts at the target's
        // left edge. Either way the menu sits just below the target.
        if (popupSize.Width > targetSize.Width) {
            p.Point = new System.Windows.Point(targetSize.Width - popupSize.Width, targetSize.Height);
        } else {
            p.Point = new System.Windows.Point(0, targetSize.Height);
        }
        p.PrimaryAxis = System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal;
        res[0] = p;
        return res;
    }

    private void OnMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
        // With no character loaded, the menu opens empty.
        if (GetViewModel().Scene.Character3D == null) {
            return;
        }
        // Falls back to the root when nothing is selected. Only the bone's Character is used, so
        // the whole skeleton is listed either way.
        evveTix.CharacterAnimation.Bone3D selectedBone = GetViewModel().Scene.SelectedBone ?? GetViewModel().Scene.Character3D.Root;
        AddCharacterBones(selectedBone.Character);
    }

    private void AddCharacterBones(evveTix.CharacterAnimation.Character3D character) {
        AddBone(character.Root, null);
    }

    private void AddBone(evveTix.CharacterAnimation.Bone3D bone, BoneItem parentViewModelItem) {
        // Example: Root → Spine → LHand → Finger. Root and Spine get no parent item. LHand is a
        // hand with no parent item, so it can expand, and it becomes the parent item of Finger and
        // of every other bone beneath it. A hand found below an expandable item cannot expand.
        bool canExpand = parentViewModelItem == null && IsHand(bone);
        var viewModel = new BoneItem(bone, canExpand, parentViewModelItem);
        BoneMenu.Items.Add(viewModel);
        if (canExpand) {
            parentViewModelItem = viewModel;
        }
        // Children are visited after their parent is added, so the menu lists bones in depth-first
        // pre-order.
        foreach (evveTix.CharacterAnimation.Bone3D c in BoneUtilities.hgi(bone)) {
            AddBone(c, parentViewModelItem);
        }
    }

    private void OnMenuClosed(object sender, System.Windows.RoutedEventArgs e) {
        // Items are rebuilt on every open, so clearing them here keeps a reopened menu from
        // listing the bones twice.
        BoneMenu.Items.Clear();
        if (highlightedNode != null) {
            highlightedNode.grc(false);
            highlightedNode = null;
        }
    }

    private void OnBoneChecked(object sender, System.Windows.RoutedEventArgs e) {
        var b = ((System.Windows.Controls.CheckBox)sender).Tag as evveTix.CharacterAnimation.Bone3D;
        // The check box's Tag is expected to hold the bone. goz looks up the scene's node for it;
        // if that node is null, only the old node is reset.
        BoneNode node = GetViewModel().Scene.goz(b);
        // Checking the node that is already tracked changes nothing and skips the invalidate.
        if (ReferenceEquals(node, highlightedNode)) {
            return;
        }
        if (highlightedNode != null) {
            highlightedNode.grc(false);
        }
        if (node != null) {
            node.grc(true);
        }
        highlightedNode = node;
        // The animation editor is invalidated after the node states change.
        GetViewModel().AnimationEditor.Invalidate();
    }

    private void OnBoneMenuItemClick(object sender, System.Windows.RoutedEventArgs e) {
        // OriginalSource is the MenuItem actually clicked, and its DataContext is the BoneItem it
        // was generated for.
        GetViewModel().Scene.SelectedBone = ((BoneItem)((System.Windows.Controls.MenuItem)e.OriginalSource).DataContext).Bone;
    }

    private static bool IsHand(evveTix.CharacterAnimation.Bone3D item) {
        evveTix.CharacterAnimation.Bone3D bone = item;
        // Comparison is by identity: a bone counts as a hand only if it is the very object the
        // character holds as LHand or RHand.
        return ReferenceEquals(bone, item.Character.LHand) || ReferenceEquals(bone, item.Character.RHand);
    }

    /// <summary>
    /// Menu entry for one bone. CanExpand is fixed at construction. IsParentItemExpanded mirrors
    /// the owning hand item's IsExpanded, and stays true for items that have no owner.
    /// </summary>
    public sealed class BoneItem : System.ComponentModel.INotifyPropertyChanged {

        readonly evveTix.CharacterAnimation.Bone3D bone;
        readonly bool canExpand;
        bool isExpanded;
        bool isParentItemExpanded;

        public BoneItem(evveTix.CharacterAnimation.Bone3D bone, bool canExpand, BoneItem parent) {
            this.bone = bone;
            this.canExpand = canExpand;
            // Starts from the parent's current state and then follows it. The handler reacts only
            // to the same lookup key that IsExpanded raises, and copies the sender's new value.
            // The subscription is never removed, so the parent keeps the child reachable for as
            // long as the parent lives.
            isParentItemExpanded = parent == null || parent.IsExpanded;
            if (parent != null) {
                parent.PropertyChanged += (sender, e) => {
                    if (e.PropertyName == LookupStrings.kbz(-912056593)) {
                        IsParentItemExpanded = ((BoneItem)sender).IsExpanded;
                    }
                    };
            }
        }

        /// <summary>Gets the bone.</summary>
        /// <value>The bone.</value>
        public evveTix.CharacterAnimation.Bone3D Bone {
            get {
                return bone;
            }
        }

        /// <summary>Gets a value indicating whether this instance can <c>expand</c>.</summary>
        /// <value>
        /// 	<c>true</c> if this instance can <c>expand</c>; otherwise, <c>false</c>.
        /// </value>
        public bool CanExpand {
            get {
                return canExpand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is <c>expanded</c>.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is <c>expanded</c>; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded {
            get {
                return isExpanded;
            }
            set {
                // The change is raised even when the value is unchanged, which also pushes the
                // state to child items again.
                isExpanded = value;
                OnPropertyChanged(LookupStrings.kbz(-912056593));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is parent item <c>expanded</c>.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is parent item <c>expanded</c>; otherwise, <c>false</c>.
        /// </value>
        public bool IsParentItemExpanded {
            get {
                return isParentItemExpanded;
            }
            private set {
                isParentItemExpanded = value;
                OnPropertyChanged(LookupStrings.kbz(-912008747));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName) {
            var h = PropertyChanged;
            if (h != null) {
                h(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
}
