/*
 * Code-behind for a user control that lists source-to-target bone pairs and lets the user reassign
 * the target bone of a pair. The selected list row drives SelectedSourceBoneName and
 * SelectedTargetBoneName. An accepted change to SelectedTargetBoneName writes the matching entry
 * of the data context's TargetBoneNames into the selected row, can mirror it to the symmetric row,
 * and then notifies the handlers registered through AddBoneChangedHandler. The coerce callback
 * rejects target changes unless CanChangeTargetBone is true (a per-row toggle button turns it on)
 * or the list selection is pushing a value. Highlighting an item in an open target combo box
 * publishes its name through HighlightedTargetBoneName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix;

namespace App.Views
{
	//=====================================================================================================================
	public sealed partial class BoneMappingView : UserControl
	{
		/// <summary>
		/// Setting this selects the list row whose trimmed SourceBone matches the value, ignoring
		/// case.
		/// </summary>
		public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register(
			StringTable.pxg(1111070639), typeof(string), typeof(BoneMappingView),
			new PropertyMetadata(OnSelectedSourceBoneNameChanged));
		/// <summary>
		/// The coerce callback can return the current value, which discards a new value, so the
		/// changed callback runs only for accepted values.
		/// </summary>
		public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register(
			StringTable.pxg(1111070604), typeof(string), typeof(BoneMappingView),
			new PropertyMetadata(null, OnSelectedTargetBoneNameChanged, OnSelectedTargetBoneNameCoerce));
		/// <summary>
		/// Read-only outside this class because it is set through the key; turning it false
		/// unchecks the toggle button that enabled editing.
		/// </summary>
		private static readonly DependencyPropertyKey CanChangeTargetBonePropertyKey = DependencyProperty.RegisterReadOnly(
			StringTable.pxg(1111070569), typeof(bool), typeof(BoneMappingView),
			new PropertyMetadata(false, OnCanChangeTargetBoneChanged));
		public static readonly DependencyProperty CanChangeTargetBoneProperty = CanChangeTargetBonePropertyKey.DependencyProperty;
		private static readonly DependencyPropertyKey HighlightedTargetBoneNamePropertyKey = DependencyProperty.RegisterReadOnly(
			StringTable.pxg(1111070531), typeof(string), typeof(BoneMappingView),
			new PropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty HighlightedTargetBoneNameProperty = HighlightedTargetBoneNamePropertyKey.DependencyProperty;
		/// <summary>
		/// Defaults to true, so a target change is mirrored to the symmetric row unless it is
		/// switched off.
		/// </summary>
		public static readonly DependencyProperty AutoAssignSymmetricBonesProperty = DependencyProperty.Register(
			StringTable.pxg(1111070499), typeof(bool), typeof(BoneMappingView),
			new PropertyMetadata(true));

		/// <summary>
		/// Backing delegate for the bone-changed notification, raised after a target bone has been
		/// written into a row.
		/// </summary>
		private EventHandler TargetBoneNameValueChanged;
		/// <summary>
		/// Toggle button that last enabled editing; it is cleared when editing turns off.
		/// </summary>
		private ToggleButton _currentChangeTargetBoneNameButton;
		/// <summary>
		/// Set only while the list selection copies the row's target name, so that coerce lets the
		/// copy through.
		/// </summary>
		private bool _ignoreTargetBoneNameChange;

		//-----------------------------------------------------------
		private static void OnSelectedSourceBoneNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BoneMappingView)d).CurrentSourceBoneName_Changed();
		}
		private static void OnSelectedTargetBoneNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BoneMappingView)d).CurrentTargetBoneName_Changed();
		}
		private static object OnSelectedTargetBoneNameCoerce(DependencyObject d, object value)
		{
			return ((BoneMappingView)d).CurrentTargetBoneName_Coerce(value);
		}
		private static void OnCanChangeTargetBoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BoneMappingView)d).CurrentCanChangeTargetBone_Changed();
		}

		//-----------------------------------------------------------
		public void AddBoneChangedHandler(EventHandler value)
		{
			// Lock-free add: the CompareExchange is retried until no other thread has replaced the
			// delegate between the read and the write.
			EventHandler h = TargetBoneNameValueChanged;
			EventHandler oldh;
			do
			{
				oldh = h;
				EventHandler newh = (EventHandler)Delegate.Combine(oldh, value);
				h = System.Threading.Interlocked.CompareExchange(ref TargetBoneNameValueChanged, newh, oldh);
			}
			while (h != oldh);
		}
		public void RemoveBoneChangedHandler(EventHandler value)
		{
			// Same retry loop as the add; Delegate.Remove returns the list unchanged when the
			// handler is not in it.
			EventHandler h = TargetBoneNameValueChanged;
			EventHandler oldh;
			do
			{
				oldh = h;
				EventHandler newh = (EventHandler)Delegate.Remove(oldh, value);
				h = System.Threading.Interlocked.CompareExchange(ref TargetBoneNameValueChanged, newh, oldh);
			}
			while (h != oldh);
		}

		//-----------------------------------------------------------
		public string SelectedSourceBoneName
		{
			get { return (string)GetValue(SelectedSourceBoneNameProperty); }
			set { SetValue(SelectedSourceBoneNameProperty, value); }
		}
		public string SelectedTargetBoneName
		{
			get { return (string)GetValue(SelectedTargetBoneNameProperty); }
			set { SetValue(SelectedTargetBoneNameProperty, value); }
		}
		public string HighlightedTargetBoneName
		{
			get { return (string)GetValue(HighlightedTargetBoneNameProperty); }
			private set { SetValue(HighlightedTargetBoneNamePropertyKey, value); }
		}

		public bool CanChangeTargetBone
		{
			get { return (bool)GetValue(CanChangeTargetBoneProperty); }
			private set { SetValue(CanChangeTargetBonePropertyKey, value); }
		}
		public bool AutoAssignSymmetricBones
		{
			get { return (bool)GetValue(AutoAssignSymmetricBonesProperty); }
			set { SetValue(AutoAssignSymmetricBonesProperty, value); }
		}

		//-----------------------------------------------------------
		public BoneMappingView()
		{
			InitializeComponent();

			this.Loaded += delegate
			{
				// The columns take 40% and 50% of the loaded width, for example 200 and 250 px for
				// a 500 px control.
				_ColumnSourceBone.Width = ActualWidth * 0.40;
				_ColumnTargetBone.Width = ActualWidth * 0.50;
			};

			this.IsVisibleChanged += delegate
			{
				if (!IsVisible)
				{
					// 에디터가 더 이상 보이지 않으면, 본 이름을 변경하는 옵션은 무조건 사용 불가가 된다.

					CanChangeTargetBone = false;
					HighlightedTargetBoneName = null;
				}
			};
		}

		//-----------------------------------------------------------
		private EditableBoneMap GetBoneMap()
		{
			return (EditableBoneMap)DataContext;
		}

		//------------------------------------------------------------------------------------------
		private void _BoneSourceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var item = (MotionTransferProfileItem)_BoneSourceListView.SelectedItem;

			// Because the flag bypasses coerce, the changed callback runs when the name differs
			// from the previous one. It rewrites the row's TargetBone from the map's list, may
			// mirror it, raises the handlers and turns editing off.
			_ignoreTargetBoneNameChange = true;
			SelectedTargetBoneName = (item != null) ? item.TargetBone.Trim() : null;
			_ignoreTargetBoneNameChange = false;
		}
		private void TargetBoneNameComboBox_DropDownOpened(object sender, EventArgs e)
		{
			var cb = (ComboBox)sender;
			// Opening a row's drop-down first selects that row, so a target change made from this
			// combo box applies to it.
			_BoneSourceListView.SelectedItem = cb.DataContext;

			//일단 모든 콤보 박스 항목들이 생성될 때까지 기다린다.
			if (cb.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
			{
				for (int itemIndex = 0; itemIndex < cb.Items.Count; ++itemIndex)
				{
					DependencyObject container = cb.ItemContainerGenerator.ContainerFromIndex(itemIndex);
					ControlHelper.AddPropertyValueChangedHandler(container, ComboBoxItem.IsHighlightedProperty, OnComboBoxItemHighlighted);
				}
			}
			else
			{
				// The containers are not ready yet, so the highlight handlers are attached once
				// the generator reports them generated.
				cb.ItemContainerGenerator.StatusChanged += OnComboBoxItemContainersGenerated;
			}
		}
		private void TargetBoneNameComboBox_DropDownClosed(object sender, EventArgs e)
		{
			var cb = (ComboBox)sender;
			// The subscription is dropped here in case the drop-down closed before generation
			// finished.
			cb.ItemContainerGenerator.StatusChanged -= OnComboBoxItemContainersGenerated;

			if (cb.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
			{
				for (int itemIndex = 0; itemIndex < cb.Items.Count; ++itemIndex)
				{
					DependencyObject container = cb.ItemContainerGenerator.ContainerFromIndex(itemIndex);
					ControlHelper.RemovePropertyValueChangedHandler(container, ComboBoxItem.IsHighlightedProperty, OnComboBoxItemHighlighted);
				}
			}

			// Nothing is highlighted once the drop-down is closed.
			HighlightedTargetBoneName = null;
		}
		private void OnComboBoxItemContainersGenerated(object sender, EventArgs e)
		{
			var cb = (ItemContainerGenerator)sender;

			//만약 모든 콤보 박스 항목들이 생성이 완료된 상태라면, 이제 하이라이트 처리시 조치할 핸들러를 연결한다.
			if (cb.Status == GeneratorStatus.ContainersGenerated)
			{
				for (int itemIndex = 0; itemIndex < cb.Items.Count; ++itemIndex)
				{
					DependencyObject container = cb.ContainerFromIndex(itemIndex);
					ControlHelper.AddPropertyValueChangedHandler(container, ComboBoxItem.IsHighlightedProperty, OnComboBoxItemHighlighted);
				}
			}
		}
		private void OnComboBoxItemHighlighted(object sender, EventArgs e)
		{
			var item = (ComboBoxItem)sender;
			// Each item's DataContext is a target bone name string. The handler runs when a
			// highlight is gained and when it is lost, so the property ends up holding the name of
			// whichever item's highlight changed last.
			string name = (string)item.DataContext;
			HighlightedTargetBoneName = name.Trim();
		}

		//------------------------------------------------------------------------------------------
		private void _BoneSourceListView_CurrentItemChanged(object sender, SelectionChangedEventArgs e)
		{
			var item = (MotionTransferProfileItem)_BoneSourceListView.SelectedItem;
			// No flag is set here, so coerce discards this assignment unless editing is on.
			SelectedTargetBoneName = (item != null) ? item.TargetBone.Trim() : null;
			// Setting the source name runs the case-insensitive lookup again, which selects the
			// same row.
			SelectedSourceBoneName = (item != null) ? item.SourceBone.Trim() : null;

			// Moving to another row always ends an editing session.
			CanChangeTargetBone = false;
		}
		private void CurrentSourceBoneName_Changed()
		{
			if (SelectedSourceBoneName != null)
			{
				if (_BoneSourceListView.ItemsSource != null)
				{
					// SingleOrDefault throws when two rows match the trimmed name ignoring case;
					// no match sets the selection to null.
					_BoneSourceListView.SelectedItem = _BoneSourceListView.ItemsSource
						.Cast<MotionTransferProfileItem>()
						.SingleOrDefault(item => item.SourceBone.Trim().Equals(SelectedSourceBoneName, StringComparison.InvariantCultureIgnoreCase));
					_BoneSourceListView.ScrollIntoView(_BoneSourceListView.SelectedItem);
				}
			}
		}
		private void CurrentTargetBoneName_Changed()
		{
			if (SelectedTargetBoneName != null)
			{
				if (_BoneSourceListView.SelectedItem != null)
				{
					var item = (MotionTransferProfileItem)_BoneSourceListView.SelectedItem;
					// Names are compared trimmed and without case, but the untrimmed list entry is
					// what gets stored; a duplicate match throws, and no match leaves the row
					// unchanged.
					string targetBone = GetBoneMap().TargetBoneNames
						.SingleOrDefault(name => name.Trim().Equals(SelectedTargetBoneName, StringComparison.InvariantCultureIgnoreCase));

					if (targetBone != null)
					{
						item.TargetBone = targetBone;

						if (AutoAssignSymmetricBones)
							AssignSymmetricTargetBone();

						DelegateHelper.RaiseEvent(this, TargetBoneNameValueChanged);
					}
				}
			}

			// This runs even when no name matched or no row is selected, so each accepted target
			// change closes the editing session.
			CanChangeTargetBone = false;
		}
		//------------------------------------------------------------------------------------------
		private void AssignSymmetricTargetBone()
		{
			// TargetBoneNames and SymmetricTargetBoneNames are used as parallel lists. If the
			// row's target is TargetBoneNames[3], the mirrored row receives
			// SymmetricTargetBoneNames[3]; an empty entry there leaves it unchanged.
			var item = (MotionTransferProfileItem)_BoneSourceListView.SelectedItem;
			if (item != null)
			{
				if (!string.IsNullOrEmpty(item.SymmetricSourceBone))
				{
					// Unlike the lookups above, this compares the untrimmed source names with
					// exact case and takes the first match.
					var symmetricItem = GetBoneMap().FirstOrDefault(r => r.SourceBone == item.SymmetricSourceBone);
					if (symmetricItem != null)
					{
						for (int n = 0; n < GetBoneMap().TargetBoneNames.Count; ++n)
						{
							// Only the first index whose name equals the stored target is used.
							if (GetBoneMap().TargetBoneNames[n] == item.TargetBone)
							{
								string symmetricBoneName = GetBoneMap().SymmetricTargetBoneNames[n];

								if (string.IsNullOrEmpty(symmetricBoneName))
									break;

								symmetricItem.TargetBone = symmetricBoneName;

								break;
							}
						}
					}
				}
			}
		}

		//------------------------------------------------------------------------------------------
		private void ChangeTargetBoneName_Checked(object sender, RoutedEventArgs e)
		{
			var button = (ToggleButton)sender;
			if (button.IsChecked == true)
			{
				// Selecting the row first lets the selection handler copy its target with coerce
				// bypassed, before editing is switched on.
				_BoneSourceListView.SelectedItem = button.DataContext;
				
				_currentChangeTargetBoneNameButton = button;
				// From now on coerce accepts new target names.
				CanChangeTargetBone = true;
			}
		}
		private void ChangeTargetBoneName_Unchecked(object sender, RoutedEventArgs e)
		{
			var button = (ToggleButton)sender;
			if (button.IsChecked == false)
			{
				// Only the button that started the current session can end it; unchecking any
				// other button leaves editing as it is.
				if (button == _currentChangeTargetBoneNameButton)
				{
					if (CanChangeTargetBone)
						CanChangeTargetBone = false;
				}
			}
		}
		private void CurrentCanChangeTargetBone_Changed()
		{
			if (!CanChangeTargetBone)
			{
				if (_currentChangeTargetBoneNameButton != null)
				{
					// Unchecking the button re-enters ChangeTargetBoneName_Unchecked, which finds
					// CanChangeTargetBone already false and does nothing.
					_currentChangeTargetBoneNameButton.IsChecked = false;
					_currentChangeTargetBoneNameButton = null;
				}
			}
		}

		//------------------------------------------------------------------------------------------
		private object CurrentTargetBoneName_Coerce(object value)
		{
			// Returning the current value instead of the new one makes the assignment a no-op, so
			// no change callback fires.
			if (CanChangeTargetBone)
				return value;

			if (_ignoreTargetBoneNameChange)
				return value;

			return SelectedTargetBoneName;
		}
	}
}
