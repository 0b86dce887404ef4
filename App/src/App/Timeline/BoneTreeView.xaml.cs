/*
 * Fills a context menu with one entry per bone of the current character and keeps a single track
 * editor highlighted as bones are checked in it. When the menu opens, the bone hierarchy is walked
 * depth-first from the character's root and every bone is added as a flat BoneTreeItem. Items
 * below a hand bone link to that hand's item, so they can follow its expanded state. Closing the
 * menu removes all items and clears the highlight kept in m_lastRect.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using evveTix.CharacterAnimation;

namespace App.Timeline
{
    public sealed partial class BoneTreeView : UserControl
    {
        /// <summary>
        /// Track editor currently shown as selected, or null; checking a bone moves the highlight
        /// here and closing the menu clears it.
        /// </summary>
        private TrackEditor m_lastRect;

        public BoneTreeView()
        {
            InitializeComponent();
            // The menu is placed by GetContextMenuItems rather than by a standard placement mode.
            ChainContextMenu.CustomPopupPlacementCallback = GetContextMenuItems;

            // The context menu is shown in its own popup, so it is given this control's name scope
            // to let names declared here resolve from inside it.
            System.Windows.Markup.INameScope nameScope = System.Windows.NameScope.GetNameScope(this);
            System.Windows.NameScope.SetNameScope(ChainContextMenu, nameScope);
        }

        private AnimationDocument GetDocument()
        {
            return (AnimationDocument)DataContext;
        }

        /// <summary>
        /// One placement just below the target. If the popup is wider than the target, it is
        /// shifted left so the right edges line up: a 200-wide popup on a 120-wide target starts at
        /// x = -80.
        /// </summary>
        private CustomPopupPlacement[] GetContextMenuItems(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] placement = new CustomPopupPlacement[1];

            placement[0] = new CustomPopupPlacement();

            if (popupSize.Width > targetSize.Width) //Too Big, move to the left
            {
                placement[0].Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height);
            }
            else //Align from left
            {
                placement[0].Point = new Point(0.0, targetSize.Height);
            }

            placement[0].PrimaryAxis = PopupPrimaryAxis.Horizontal;

            return placement;
        }

        private void ChainContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (GetDocument().Scene.Character3D == null)
                return;

            // Falls back to the character root when no bone is selected. Only the bone's Character
            // is used, so the whole character's tree is listed either way.
            Bone3D root = (GetDocument().Scene.SelectedBone ?? GetDocument().Scene.Character3D.Root);

            FillMenu(root.Character);
        }

        private void FillMenu(Character3D character3D)
        {
            Bone3D root = character3D.Root;
            AddBoneItem(root, null);
        }
        
        /// <summary>
        /// Items are added flat, parent before children. Only a top-level hand (no parent item) can
        /// expand. Its item then becomes the parent passed to all its descendants, while bones
        /// outside a hand keep whatever parent they received, which is null at the top.
        /// </summary>
        private void AddBoneItem(Bone3D bone, BoneTreeItem parentitem)
        {
            bool leftOrRightHand = parentitem == null && IsHand(bone);

            BoneTreeItem item = new BoneTreeItem(bone, leftOrRightHand, parentitem);
            ChainContextMenu.Items.Add(item);

            if (leftOrRightHand)
                parentitem = item;

            foreach (Bone3D child in BoneHierarchy.GetChildren(bone))
            {
                AddBoneItem(child, parentitem);
            }
        }

        private void ChainContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Clears the items so the next opening rebuilds them from the current scene.
            ChainContextMenu.Items.Clear();

            if (m_lastRect != null)
            {
                m_lastRect.SetSelected(false);
                m_lastRect = null;
            }
        }

        private void ChainContextMenu_Click(object sender, RoutedEventArgs e)
        {
            GetDocument().Scene.SelectedBone = ((BoneTreeItem)((MenuItem)e.OriginalSource).DataContext).Bone;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Tag may not hold a bone, and GetTrackEditor may return null, in which case any
            // previous highlight is simply cleared.
            Bone3D bone = ((CheckBox)sender).Tag as Bone3D;
            TrackEditor track = GetDocument().Scene.GetTrackEditor(bone);
            if (track == m_lastRect)
                return;

            if (m_lastRect != null)
                m_lastRect.SetSelected(false);
            if (track != null)
                track.SetSelected(true);
            m_lastRect = track;

            GetDocument().AnimationEditor.Invalidate();
        }

        private static bool IsHand(Bone3D bone)
        {
            return (bone == bone.Character.LHand || bone == bone.Character.RHand);
        }

        public sealed class BoneTreeItem : System.ComponentModel.INotifyPropertyChanged
        {
            private readonly Bone3D m_bone;
            private readonly bool m_canExpand;
            private bool m_isExpanded;
            /// <summary>
            /// Mirrors the parent item's IsExpanded. It is true when there is no parent, so
            /// top-level items count as visible.
            /// </summary>
            private bool isparentitemexpanded;

            public BoneTreeItem(Bone3D bone, bool canexpand, BoneTreeItem parent)
            {
                m_bone = bone;
                m_canExpand = canexpand;
                isparentitemexpanded = parent == null ? true : parent.IsExpanded;

                if (parent != null)
                    parent.PropertyChanged += new PropertyChangedEventHandler(OnParentPropertyChanged);
            }

            public Bone3D Bone
            {
                get { return m_bone; }
            }

            public bool CanExpand
            {
                get { return m_canExpand; }
            }

            public bool IsExpanded
            {
                get { return m_isExpanded; }
                set
                {
                    m_isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }

            public bool IsParentItemExpanded
            {
                get { return isparentitemexpanded; }
                private set
                {
                    isparentitemexpanded = value;
                    OnPropertyChanged("IsParentItemExpanded");
                }
            }

            private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs e) {
                string propertyName = e.PropertyName;
                if (("IsExpanded" == propertyName)) {
                    IsParentItemExpanded = ((BoneTreeItem)sender).IsExpanded;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string propertyName)
            {
                var handlers = PropertyChanged;
                if (handlers != null)
                    handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
