/*
 * Hosts a drop-down listing every bone of the scene's current character; the list is rebuilt on
 * each open and emptied on close. Hovering an item previews that bone as the selection. A click
 * stores the bone in the menu's Tag, and on close the selection is taken from Tag. Closing without
 * a click therefore restores the selection that was held at open.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;


namespace dorvoVio
{
    public partial class SelectButtonContent : UserControl
    {
        MocapContext Context => (MocapContext) DataContext;

        public SelectButtonContent()
        {
            InitializeComponent();
            menu.CustomPopupPlacementCallback = PlaceMenu;

            // temp fix for .NET 4.0 bug where popup doesn't inherit parent NameScope property
            var nameScope = NameScope.GetNameScope(this);
            NameScope.SetNameScope(menu, nameScope);
        }


        /// <summary>
        /// Left-aligns the popup under the button when it is no wider than the button; otherwise it
        /// right-aligns them. For example, a 200-wide menu under a 120-wide button is placed at x =
        /// -80.
        /// </summary>
        private static CustomPopupPlacement[] PlaceMenu(Size popupSize, Size targetSize, Point offset)
        {
            var placement = new CustomPopupPlacement
            {
                Point = popupSize.Width <= targetSize.Width
                            ? new Point(0, targetSize.Height)
                            : new Point(targetSize.Width - popupSize.Width, targetSize.Height),
                PrimaryAxis = PopupPrimaryAxis.Horizontal
            };

            return new[] { placement };
        }



        private void menu_Opened(object sender, RoutedEventArgs args)
        {
            var character = Context.Scene.Character3D;
            if (character != null)
            {
                // Tag keeps the selection to restore on close; menuItem_Click replaces it with the
                // chosen bone.
                menu.Tag = character.Selection;
                FillMenu(character);
            }
        }

        private void FillMenu(Character3D character)
        {
            BoneItem lastHand = null;
            foreach (var bone in character.Bones)
            {
                bool isHand = IsHandBone(bone);
                bool isFinger = IsFingerBone(bone);

                // A finger item links to the most recent hand item seen before it in bone order,
                // or to null if no hand came earlier.
                var boneItem = new BoneItem(bone, isHand, isFinger ? lastHand : null);
                if (isHand)
                {
                    lastHand = boneItem;
                }

                menu.Items.Add(boneItem);
            }
        }

        private void menu_Closed(object sender, RoutedEventArgs args)
        {
            // Must run before Tag is cleared, because it reads the bone from Tag.
            UpdateSelection();
            menu.Items.Clear();
            menu.Tag = null;
            menuItemHighlighted = null;
        }

        private void menuItem_Click(object sender, RoutedEventArgs args)
        {
            menu.Tag = ((BoneItem) ((MenuItem) args.OriginalSource).DataContext).Bone;
        }



        /// <summary>
        /// The checkbox under the pointer, or null. It tells whether an unhighlight was followed by
        /// a new highlight.
        /// </summary>
        CheckBox menuItemHighlighted;

        void menuItem_Highlighted(object sender, RoutedEventArgs args)
        {
            var checkBox = (CheckBox) sender;
            var bone = checkBox.Tag as Bone3D;
            var character = Context.Scene.Character3D;
            if (character != null)
            {
                // A tag that is not a Bone3D sets the selection to null.
                character.Selection = bone;
            }

            menuItemHighlighted = checkBox;
        }

        void menuItem_Unhighlighted(object sender, RoutedEventArgs args)
        {
            var checkBox = (CheckBox) sender;
            if (checkBox == menuItemHighlighted)
            {
                menuItemHighlighted = null;
            }

            // don't change selection immediatelly, so we don't jump around; if there was possibility of highlight change (beginning at current item),
            // wait to see it it actually happen, then check again (this code will be called once for all such subsequent highlights)
            Dispatcher.BeginInvoke((Action) RestorePreviousSelectionIfNeeded);
        }

        /// <summary>
        /// Runs after the queued highlight events. If the menu is open and nothing is highlighted,
        /// the selection returns to Tag.
        /// </summary>
        private void RestorePreviousSelectionIfNeeded()
        {
            if (menu.IsOpen &&
                menuItemHighlighted == null)
            {
                UpdateSelection();
            }
        }

        private void UpdateSelection()
        {
            if (Context.Scene.Character3D != null)
            {
                Context.Scene.Character3D.Selection = menu.Tag as Bone3D;
            }
        }



        static bool IsHandBone(Bone3D bone)
        {
            return bone.Name.EndsWith("Hand", StringComparison.InvariantCultureIgnoreCase);
        }

        static bool IsFingerBone(Bone3D bone)
        {
            // Walks all ancestors, so bones at any depth below a hand count as fingers.
            for (Bone3D b = bone.Parent; b != null; b = b.Parent)
            {
                if (IsHandBone(b))
                {
                    return true;
                }
            }

            return false;
        }



        // "can expand" and "is expanded" states are stored separately, so all indent settings are retained even when certain subtree is collapsed
        public class BoneItem : INotifyPropertyChanged
        {
            public BoneItem(Bone3D bone, bool canExpand, BoneItem parentItem)
            {
                this.Bone = bone;
                this.CanExpand = canExpand;
                // Items with no parent hand start visible; others copy the hand's current flag.
                this.isParentItemExpanded = parentItem == null || parentItem.IsExpanded;
                if (parentItem != null)
                {
                    parentItem.PropertyChanged += OnParentItemPropertyChanged;
                }
            }

            public Bone3D Bone { get; }

            public bool CanExpand { get; }

            bool isExpanded;

            public bool IsExpanded
            {
                get => isExpanded;
                set
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }

            bool isParentItemExpanded;

            public bool IsParentItemExpanded
            {
                get => isParentItemExpanded;
                private set
                {
                    isParentItemExpanded = value;
                    OnPropertyChanged(nameof(IsParentItemExpanded));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            void OnParentItemPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(IsExpanded):
                        // Only IsExpanded changes propagate, so visibility follows one level, from
                        // a hand to its linked items.
                        IsParentItemExpanded = ((BoneItem) sender).IsExpanded;
                        break;
                }
            }
        }
    }
}
