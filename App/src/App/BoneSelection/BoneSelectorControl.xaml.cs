/*
 * Popup menu that lists the current character's bones each time it opens and writes the user's
 * pick to Character3D.Selection. On open, the menu's Tag holds the selection at that moment and
 * items are added depth-first from the root bone. Clicking an item moves Tag to that bone, while
 * checking a box sets Selection at once. Closing the menu, or unchecking the last checked box
 * while it is open, sets Selection from Tag. Bones below a left or right hand are grouped under
 * that hand's item, whose expansion state BoneTreeItem passes to them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using evveTix.CharacterAnimation;

// ReSharper disable once CheckNamespace
namespace App.BoneSelection
{
	public sealed partial class BoneSelectorControl
	{
		private CheckBox _checkedCheckBox;

		public BoneSelectorControl()
		{
			InitializeComponent();

			_bonePathMenu.CustomPopupPlacementCallback = _calculateSubMenuPlacement;
			var scope = NameScope.GetNameScope(this);
			// Gives the menu this control's name scope, so name lookups made from inside the menu
			// resolve against the control's named elements.
			NameScope.SetNameScope(_bonePathMenu, scope);
		}

		private SceneViewModel _viewModel() => (SceneViewModel)DataContext;

		/// <summary>
		/// Places the popup just below the target with a horizontal primary axis. A wider popup is
		/// shifted left so the right edges line up: a 200-wide popup on a 120-wide target gets x =
		/// -80; otherwise the left edges line up at x = 0.
		/// </summary>
		private CustomPopupPlacement[] _calculateSubMenuPlacement(Size popupSize, Size targetSize, Point offset)
		{
			CustomPopupPlacement e = default;
			var result = new CustomPopupPlacement[1];

			if (popupSize.Width > targetSize.Width)
			{
				e.Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height);
			}
			else
			{
				e.Point = new Point(0, targetSize.Height);
			}

			e.PrimaryAxis = PopupPrimaryAxis.Horizontal;

			result[0] = e;

			return result;
		}

		private void _onBonePathMenuOpened(object sender, RoutedEventArgs e)
		{
			// DataContext must be a SceneViewModel, or the cast throws.
			var character3D = this._viewModel().Scene.Character3D;
			if (character3D != null)
			{
				_bonePathMenu.Tag = character3D.Selection;
				_initializeBonePathMenu(character3D);
			}
		}

		private void _onBonePathMenuClosed(object sender, RoutedEventArgs e)
		{
			// Selection is applied from Tag before Tag is cleared; in the other order Selection
			// would always be set to null on close.
			_updateCheckBox();
			_bonePathMenu.Items.Clear();
			_bonePathMenu.Tag = null;
			_checkedCheckBox = null;
		}

		private void _initializeBonePathMenu(Character3D character)
		{
			var root = character.Root;
			_addBonePathMenuItem(root, null);
		}

		/// <summary>
		/// Pre-order recursion, so each bone's item precedes its descendants. Only a left or right
		/// hand that is not already inside a path starts one. That hand's item then becomes the
		/// parent item of every bone below it, not just its direct children.
		/// </summary>
		private void _addBonePathMenuItem(Bone3D bone, BoneTreeItem pathItem)
		{
			var isBeginningOfPath = pathItem == null && _isBeginningOfPath(bone);

			var menuItem = new BoneTreeItem(bone, isBeginningOfPath, pathItem);
			_bonePathMenu.Items.Add(menuItem);

			if (isBeginningOfPath)
			{
				pathItem = menuItem;
			}

			foreach (var child in BoneHierarchy.gcd(bone))
			{
				_addBonePathMenuItem(child, pathItem);
			}
		}

		private void _onBonePathItemClicked(object sender, RoutedEventArgs e)
		{
			// Clicking only records the bone in Tag; the selection changes when the menu closes.
			_bonePathMenu.Tag = ((BoneTreeItem)((MenuItem)e.OriginalSource).DataContext).Bone;
		}

		private void _onCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			var checkBox = (CheckBox)sender;
			var bone = checkBox.Tag as Bone3D;

			var viewModel = this._viewModel();
			var character3D = viewModel.Scene.Character3D;
			if (character3D != null)
			{
				// A Tag that is not a Bone3D sets Selection to null.
				character3D.Selection = bone;
			}

			_checkedCheckBox = checkBox;
		}

		private void _onCheckBoxUnchecked(object sender, RoutedEventArgs e)
		{
			var checkBox = (CheckBox)sender;

			// Unchecking a box other than the recorded one leaves the record in place.
			if (checkBox == _checkedCheckBox)
			{
				_checkedCheckBox = null;
			}

			// Deferred so that a check of another box handled before this runs sets
			// _checkedCheckBox again, and the deferred call then returns without doing anything.
			Dispatcher.BeginInvoke(new Action(_hideBonePathMenuIfReady));
		}

		private void _hideBonePathMenuIfReady()
		{
			// Acts only while the menu is open and no box is checked. Selection then falls back to
			// Tag, which holds the selection at open time or the last clicked bone.
			if (_bonePathMenu.IsOpen == false || _checkedCheckBox != null)
			{
				return;
			}

			_updateCheckBox();
		}

		private void _updateCheckBox()
		{
			var viewModel = this._viewModel();
			if (viewModel.Scene.Character3D == null)
			{
				return;
			}

			var character3D = viewModel.Scene.Character3D;
			character3D.Selection = _bonePathMenu.Tag as Bone3D;
		}

		private static bool _isBeginningOfPath(Bone3D bone)
		{
			// Assumes every bone has a non-null Character.
			var character = bone.Character;

			if (bone == character.LHand || bone == character.RHand)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// View state for one menu item. CanExpand marks a hand item that starts a path.
		/// IsParentItemExpanded follows that path item's IsExpanded through its PropertyChanged
		/// event.
		/// </summary>
		public sealed class BoneTreeItem : INotifyPropertyChanged
		{
			private readonly Bone3D _bone;
			private readonly bool _canExpand;

			private bool _isExpanded;
			private bool _isParentItemExpanded;

			public BoneTreeItem(Bone3D bone, bool canExpand, BoneTreeItem parentItem)
			{
				_bone = bone;
				_canExpand = canExpand;

				// Items with no path item count as having an expanded parent.
				_isParentItemExpanded = parentItem == null || parentItem.IsExpanded;

				if (parentItem != null)
				{
					// Only IsExpanded changes are forwarded. The child then raises its own
					// PropertyChanged for IsParentItemExpanded.
					parentItem.PropertyChanged += (sender, args) =>
					{
						switch (args.PropertyName)
						{
							case nameof(IsExpanded):
							{
								IsParentItemExpanded = ((BoneTreeItem)sender).IsExpanded;
								break;
							}
						}
					};
				}
			}

			public Bone3D Bone => _bone;
			public bool CanExpand => _canExpand;

			public bool IsExpanded
			{
				get => _isExpanded;
				set
				{
					// Notifies even when the value is unchanged.
					_isExpanded = value;
					_onPropertyChanged(nameof(IsExpanded));
				}
			}

			public bool IsParentItemExpanded
			{
				get => _isParentItemExpanded;
				private set
				{
					_isParentItemExpanded = value;
					_onPropertyChanged(nameof(IsParentItemExpanded));
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void _onPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
