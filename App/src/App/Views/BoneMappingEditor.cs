/*
 * Provides a WPF editor for an EditableBoneMap bound as DataContext, whose entries pair a source
 * bone with one or more targets that carry a bone name and swing and twist weights. Selecting a
 * row pushes its source name and current target name out through dependency properties. Names
 * written in from outside either select a row or, after a check that no other target holds the
 * name, are assigned to a target. Pick mode starts when a row's toggle is checked and is tracked
 * by CanChangeTargetBone; it ends on a handled name, a selection change, an unchecked toggle or
 * hiding the control. Target edits raise MappingChanged and, when AutoAssignSymmetricBones is on,
 * are mirrored onto the symmetric entry, with isUpdatingTargets muting the notifications that
 * mirroring itself causes.
 */
namespace App.Views
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;
    using System.Windows;
    using evveTix.CharacterAnimation.MotionTransfer;
    using zensaNix;
    using BoneMapTarget = BoneMapEntry.BoneMapTarget;
    
    
    public sealed partial class BoneMappingEditor : UserControl
    {
        /// <summary>
        /// Raised for edits and list changes on subscribed targets unless mirroring is running, and
        /// once after each completed mirroring pass; it carries EventArgs.Empty, so listeners must
        /// re-read the map themselves.
        /// </summary>
        public event EventHandler MappingChanged;

        /// <summary>
        /// Setting this from outside selects the entry whose trimmed source bone matches it
        /// ignoring case; the control also writes it back, trimmed, on each list selection change.
        /// </summary>
        public static readonly DependencyProperty SelectedSourceBoneNameProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194590216), typeof(string), typeof(BoneMappingEditor), new PropertyMetadata(new PropertyChangedCallback(OnSelectedSourceBoneNameChanged)));
        /// <summary>
        /// Written by selection changes and from outside; each change tries to assign the matching
        /// target bone name to the active or current target.
        /// </summary>
        public static readonly DependencyProperty SelectedTargetBoneNameProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194590715), typeof(string), typeof(BoneMappingEditor),  new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedTargetBoneNameChanged), new CoerceValueCallback(CoerceSelectedTargetBoneName)));
        /// <summary>
        /// True only while a pick toggle is checked; only this class can set it, through the key,
        /// and dropping it to false unchecks and forgets the active toggle.
        /// </summary>
        private static readonly DependencyPropertyKey CanChangeTargetBonePropertyKey = DependencyProperty.RegisterReadOnly(ResourceStrings4.GetString(-194590686), typeof(bool), typeof(BoneMappingEditor), new PropertyMetadata(false, new PropertyChangedCallback(OnCanChangeTargetBoneChanged)));
        public static readonly DependencyProperty CanChangeTargetBoneProperty = CanChangeTargetBonePropertyKey.DependencyProperty;
        /// <summary>
        /// Trimmed name of the item under the mouse in an open target drop-down, reset to null when
        /// the drop-down closes or the control is hidden.
        /// </summary>
        private static readonly DependencyPropertyKey HighlightedTargetBoneNamePropertyKey = DependencyProperty.RegisterReadOnly(ResourceStrings4.GetString(-194590644), typeof(string), typeof(BoneMappingEditor),  new PropertyMetadata(null));
        public static readonly DependencyProperty HighlightedTargetBoneNameProperty = HighlightedTargetBoneNamePropertyKey.DependencyProperty;
        /// <summary>
        /// Defaults to true, so mirroring onto symmetric entries is on unless turned off.
        /// </summary>
        public static readonly DependencyProperty AutoAssignSymmetricBonesProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194590612), typeof(bool), typeof(BoneMappingEditor), new PropertyMetadata(true));
        /// <summary>
        /// Both commands are shared by every instance; the handlers here act only on the
        /// BoneMapEntry or BoneMapTarget passed as the command parameter.
        /// </summary>
        private static readonly RoutedCommand clearSourceCommand = new RoutedCommand();
        private static readonly RoutedCommand clearTargetCommand = new RoutedCommand();
        /// <summary>
        /// Set while AssignSymmetricBones rebuilds the symmetric entry's targets, so the change
        /// handlers neither raise MappingChanged nor start another mirroring pass from inside that
        /// one.
        /// </summary>
        private bool isUpdatingTargets;
        /// <summary>
        /// Toggle of the row being picked for; a name written to SelectedTargetBoneName goes to
        /// this toggle's target first, and the field is cleared when CanChangeTargetBone turns
        /// false.
        /// </summary>
        private ToggleButton activeTargetToggle;
        
        public BoneMappingEditor()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
            // Resubscribes the target listeners each time the bound map is replaced, including
            // when it becomes null.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }
        
        /// <summary>
        /// The static callbacks required by the property metadata only forward to the instance
        /// methods of the same name on the control that owns the value.
        /// </summary>
        private static void OnSelectedSourceBoneNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BoneMappingEditor)d).OnSelectedSourceBoneNameChanged();
        }
        
        private static void OnSelectedTargetBoneNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BoneMappingEditor)d).OnSelectedTargetBoneNameChanged();
        }
        
        private static object CoerceSelectedTargetBoneName(DependencyObject d, object baseValue)
        {
            return ((BoneMappingEditor)d).CoerceSelectedTargetBoneName(baseValue);
        }
        
        private static void OnCanChangeTargetBoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BoneMappingEditor)d).OnCanChangeTargetBoneChanged();
        }

        public string SelectedSourceBoneName
        {
            get
            {
                return (string)GetValue(SelectedSourceBoneNameProperty);
            }
            set
            {
                SetValue(SelectedSourceBoneNameProperty, value);
            }
        }
        
        public string SelectedTargetBoneName
        {
            get
            {
                return (string)GetValue(SelectedTargetBoneNameProperty);
            }
            set
            {
                SetValue(SelectedTargetBoneNameProperty, value);
            }
        }
        
        public string HighlightedTargetBoneName
        {
            get
            {
                return (string)GetValue(HighlightedTargetBoneNameProperty);
            }
            private set
            {
                SetValue(HighlightedTargetBoneNamePropertyKey, value);
            }
        }
        
        public bool CanChangeTargetBone
        {
            get
            {
                return (bool)GetValue(CanChangeTargetBoneProperty);
            }
            private set
            {
                SetValue(CanChangeTargetBonePropertyKey, value);
            }
        }
        
        public bool AutoAssignSymmetricBones
        {
            get
            {
                return (bool)GetValue(AutoAssignSymmetricBonesProperty);
            }
            set
            {
                SetValue(AutoAssignSymmetricBonesProperty, value);
            }
        }
        
        public static RoutedCommand ClearSourceCommand
        {
            get
            {
                return clearSourceCommand;
            }
        }
        
        public static RoutedCommand ClearTargetCommand
        {
            get
            {
                return clearTargetCommand;
            }
        }
        
        /// <summary>
        /// Returns the DataContext as the map, or null when none is set; callers that may run
        /// without a map use ?. on the result.
        /// </summary>
        private EditableBoneMap GetBoneMap()
        {
            return (EditableBoneMap)this.DataContext;
        }
        
        private void OnClearSourceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter that is not an entry leaves the command unhandled, so it can keep
            // routing.
            BoneMapEntry entry = e.Parameter as BoneMapEntry;

            if (entry != null)
            {
                // AddEmptyTarget first checks that the entry belongs to the current map.
                this.AddEmptyTarget(entry);
                e.Handled = true;
            }
        }
        
        private void OnClearSourceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            BoneMapEntry entry = e.Parameter as BoneMapEntry;
            if (entry != null)
            {
                // Enabled only for an enabled entry in which no target has the special name from
                // ResourceStrings4.GetString(-194536323); a disabled entry, or one with such a
                // target, greys the command out.
                e.CanExecute = (entry.Targets.All((BoneMapTarget target) => target.BoneName != ResourceStrings4.GetString(-194536323)) && entry.Enabled);
                e.Handled = true;
            }
        }
        
        private void OnClearTargetExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BoneMapTarget target = e.Parameter as BoneMapTarget;
            if (target != null)
            {
                // RemoveTarget leaves the entry with at least one target.
                this.RemoveTarget(target);
                e.Handled = true;
            }
        }
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both values are cast to EditableBoneMap; a null value skips the matching half of the
            // resubscription.
            this.UpdateSubscriptions((EditableBoneMap)e.OldValue, (EditableBoneMap)e.NewValue);
        }
        
        private void UpdateSubscriptions(EditableBoneMap oldMap, EditableBoneMap newMap)
        {
            if (oldMap != null)
            {
                // Detaching uses fresh delegates; this works because delegates to the same method
                // on the same instance compare equal.
                foreach (BoneMapEntry item in oldMap)
                {
                    foreach (BoneMapTarget target in item.Targets)
                    {
                        target.PropertyChanged -= new PropertyChangedEventHandler(this.OnTargetPropertyChanged);
                    }
                    
                    item.RemoveChangedListener(new NotifyCollectionChangedEventHandler(this.OnTargetsCollectionChanged));
                }
            }
            if (newMap != null)
            {
                // Only entries present in the map when it is assigned are hooked here; their
                // target lists are then tracked through OnTargetsCollectionChanged.
                foreach (BoneMapEntry item in newMap)
                {
                    item.AddChangedListener(new NotifyCollectionChangedEventHandler(this.OnTargetsCollectionChanged));
                    foreach (BoneMapTarget target in item.Targets)
                    {
                        target.PropertyChanged += new PropertyChangedEventHandler(this.OnTargetPropertyChanged);
                    }
                }
            }
        }
        
        private void OnTargetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps per-target subscriptions in step with the entry's target list even while
            // mirroring runs, so targets created by AssignSymmetricBones are tracked too.
            if (e.OldItems != null)
            {
                foreach (BoneMapTarget item in e.OldItems.Cast<BoneMapTarget>())
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(this.OnTargetPropertyChanged);
                }
            }
            if (e.NewItems != null)
            {
                foreach (BoneMapTarget target in e.NewItems.Cast<BoneMapTarget>())
                {
                    target.PropertyChanged += new PropertyChangedEventHandler(this.OnTargetPropertyChanged);
                }
            }
            if (!this.isUpdatingTargets)
            {
                EventHandler handler;

                if ((handler = this.MappingChanged) != null)
                {
                    handler(this, EventArgs.Empty);
                }
                if (this.AutoAssignSymmetricBones)
                {
                    // The cast relies on the listener being raised with the changed entry as
                    // sender.
                    BoneMapEntry entry = (BoneMapEntry)sender;
                    this.AssignSymmetricBones(entry);
                }
            }
        }
        
        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.isUpdatingTargets)
            {
                EventHandler handler;

                if ((handler = this.MappingChanged) != null)
                {
                    handler(this, EventArgs.Empty);
                }
                if (this.AutoAssignSymmetricBones)
                {
                    // Any property change on a target, a weight edit included, counts as a mapping
                    // change; the owning entry is reached through OwnerItem and mirrored.
                    BoneMapEntry entry = ((BoneMapTarget)sender).OwnerItem;
                    this.AssignSymmetricBones(entry);
                }
            }
        }
        
        /// <summary>
        /// Returns false while the drop-down's containers are not generated yet, so the caller can
        /// retry from StatusChanged; once they exist, each item is enabled or disabled and watched
        /// for highlighting.
        /// </summary>
        private bool InitializeTargetItems(ItemContainerGenerator generator)
        {
            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                BoneMapTarget comboTarget = null;
                for (int i = 0; i < generator.Items.Count; i++)
                {
                    ComboBoxItem comboItem = (ComboBoxItem)generator.ContainerFromIndex(i);
                    if (comboTarget == null)
                    {
                        // Each item's Tag is taken to be its ComboBox; that combo's DataContext,
                        // read once from the first item, is the target this drop-down edits.
                        comboTarget = (BoneMapTarget)((ComboBox)comboItem.Tag).DataContext;
                    }
                    // An item stays enabled if it is this target's current name, the special name,
                    // or a name no target in the map holds; e.g. with targets named A and B, the
                    // drop-down for A enables A and disables B.
                    comboItem.IsEnabled = Equals(comboItem.DataContext, comboTarget.BoneName) || Equals(comboItem.DataContext, ResourceStrings4.GetString(-194536323)) || !this.GetBoneMap().SelectMany((BoneMapEntry entry) => entry.Targets).Any((BoneMapTarget target) => Equals(target.BoneName, comboItem.DataContext));
                    // These highlight handlers are removed again in OnTargetComboDropDownClosed.
                    ControlHelper.AddPropertyValueChangedHandler(comboItem, ComboBoxItem.IsHighlightedProperty, OnComboItemHighlighted);
                }
                return true;
            }
            return false;
        }
        
        private void OnTargetComboDropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Opening a target's drop-down selects its row; when that changes the row,
            // OnBoneListSelectionChanged also ends any pick mode.
            this.boneListView.SelectedItem = ((BoneMapTarget)comboBox.DataContext).OwnerItem;
            if (!this.InitializeTargetItems(comboBox.ItemContainerGenerator))
            {
                // If containers do not exist yet, the status handler reruns InitializeTargetItems
                // when they do; the handler is detached on close.
                comboBox.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerStatusChanged);
            }
        }
        
        private void OnTargetComboDropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            comboBox.ItemContainerGenerator.StatusChanged -= new EventHandler(this.OnItemContainerStatusChanged);
            // Highlight handlers are removed only when containers exist, matching the condition
            // under which InitializeTargetItems added them.
            if (comboBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    ControlHelper.RemovePropertyValueChangedHandler(comboBox.ItemContainerGenerator.ContainerFromIndex(i), ComboBoxItem.IsHighlightedProperty, OnComboItemHighlighted);
                }
            }
            this.HighlightedTargetBoneName = null;
        }
        
        private void OnItemContainerStatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = (ItemContainerGenerator)sender;
            // Runs on each generator status change while the drop-down is open;
            // InitializeTargetItems ignores every state but ContainersGenerated.
            this.InitializeTargetItems(generator);
        }
        
        private void OnComboItemHighlighted(object sender, EventArgs e)
        {
            ComboBoxItem comboItem = (ComboBoxItem)sender;
            // The cast requires the combo's items to be strings; the name is trimmed to match the
            // trimmed names the control pushes elsewhere.
            string text = (string)comboItem.DataContext;
            this.HighlightedTargetBoneName = text.Trim();
        }
        
        /// <summary>
        /// Picking is cancelled on every selection change before the names are pushed, so the
        /// new target name is not taken as a pick.
        /// </summary>
        private void OnBoneListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CanChangeTargetBone = false;
            BoneMapEntry item = (BoneMapEntry)this.boneListView.SelectedItem;
            // The focused target of the row if there is one, else its first target, so on a
            // multi-target row the pushed name follows focus.
            BoneMapTarget targetNode = this.GetCurrentTarget();
            // Both names are trimmed, and null propagation yields null for an empty selection or a
            // row without targets.
            this.SelectedTargetBoneName = targetNode?.BoneName?.Trim();
            // Source is written last; its callback looks the row up again by name and finds the
            // row already selected.
            this.SelectedSourceBoneName = item?.SourceBone?.Trim();
        }
        
        private void OnSelectedSourceBoneNameChanged()
        {
            // A null name or a missing items source leaves the selection as it is instead of
            // clearing it.
            if (this.SelectedSourceBoneName == null || this.boneListView.ItemsSource == null)
            {
                return;
            }
            // Matches the trimmed source name ignoring case, so an entry named " hand " matches a
            // value of "Hand"; no match selects nothing, and two matches make SingleOrDefault
            // throw InvalidOperationException.
            this.boneListView.SelectedItem = this.boneListView.ItemsSource.Cast<BoneMapEntry>().SingleOrDefault((BoneMapEntry entry) => string.Compare(entry.SourceBone.Trim(), this.SelectedSourceBoneName, StringComparison.InvariantCultureIgnoreCase) == 0);
            this.boneListView.ScrollIntoView(this.boneListView.SelectedItem);
        }
        
        private void OnSelectedTargetBoneNameChanged()
        {
            // While picking, the active toggle's target receives the name; otherwise the focused
            // or first target of the selected row does.
            BoneMapTarget targetNode = this.activeTargetToggle?.DataContext as BoneMapTarget;
            if (targetNode == null)
            {
                targetNode = this.GetCurrentTarget();
            }
            if (this.SelectedTargetBoneName != null && targetNode != null)
            {
                // Maps the written value to its exact spelling in TargetBoneNames by a trimmed,
                // case-insensitive match; an unknown name assigns nothing, and two matching listed
                // names make SingleOrDefault throw.
                string boneName = this.GetBoneMap().TargetBoneNames.SingleOrDefault((string name) => string.Equals(name.Trim(), this.SelectedTargetBoneName, StringComparison.InvariantCultureIgnoreCase));
                if (boneName != null)
                {
                    // Uniqueness is checked by exact name across every target in the map.
                    BoneMapTarget assignedTarget = this.GetBoneMap().SelectMany((BoneMapEntry entry) => entry.Targets).FirstOrDefault((BoneMapTarget target) => target.BoneName == boneName);
                    // Assigns when the name is free, is the special name, or already belongs to
                    // this same target.
                    if (assignedTarget == null || boneName == ResourceStrings4.GetString(-194536323) || assignedTarget == targetNode)
                    {
                        targetNode.BoneName = boneName;
                    }
                    else
                    {
                        // The message names the source bone already using that target bone;
                        // returning here leaves pick mode on so another name can be tried.
                        MessageBox.Show(string.Format(ResourceStrings4.GetString(-194590581), assignedTarget.OwnerItem.SourceBone.Trim(), this.SelectedTargetBoneName), ResourceStrings4.GetString(-194590467), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }
            // Reached after an assignment, an unknown name, or a null name or target; each of
            // these ends pick mode, which also unchecks the active toggle.
            this.CanChangeTargetBone = false;
        }
        
        private BoneMapTarget GetCurrentTarget()
        {
            BoneMapEntry entry = (BoneMapEntry)this.boneListView.SelectedItem;
            if (entry == null)
            {
                return null;
            }
            // Focus is looked up in the list view's focus scope, and its DataContext counts only
            // if it is a target of the selected row, so focus on another row is ignored.
            BoneMapTarget target = (FocusManager.GetFocusedElement(this.boneListView) as FrameworkElement)?.DataContext as BoneMapTarget;
            if (target != null && entry.Targets.Contains(target))
            {
                return target;
            }
            // Falls back to the first target, or null when the row has none.
            return entry.Targets.FirstOrDefault();
        }
        
        private void AssignSymmetricBones(BoneMapEntry changedEntry)
        {
            // Mirrors only when the name from changedEntry.GetTargetBoneName() is neither null nor
            // empty, and only onto the entry whose source bone equals it exactly.
            if (!string.IsNullOrEmpty(changedEntry.GetTargetBoneName()))
            {
                BoneMapEntry symmetricEntry = this.GetBoneMap().FirstOrDefault((BoneMapEntry entry) => entry.SourceBone == changedEntry.GetTargetBoneName());
                if (symmetricEntry != null)
                {
                    // This first pass checks every mirrored name before anything changes, so a
                    // conflict aborts with the map untouched.
                    foreach (BoneMapTarget target in changedEntry.Targets)
                    {
                        string symmetricBoneName = this.GetSymmetricBoneName(target.BoneName);
                        if (symmetricBoneName == null)
                        {
                            continue;
                        }
                        BoneMapTarget assignedTarget = this.GetBoneMap().SelectMany((BoneMapEntry entry) => entry.Targets).FirstOrDefault((BoneMapTarget node) => node.BoneName == symmetricBoneName);
                        // A mirrored name conflicts when another entry's target already holds it,
                        // unless it is the special name; names already on the symmetric entry are
                        // fine, because its targets are about to be replaced.
                        if (assignedTarget != null && symmetricBoneName != ResourceStrings4.GetString(-194536323) && assignedTarget.OwnerItem != symmetricEntry)
                        {
                            MessageBox.Show(string.Format(ResourceStrings4.GetString(-194589951), symmetricEntry.SourceBone.Trim(), symmetricBoneName.Trim(), assignedTarget.OwnerItem.SourceBone.Trim()), ResourceStrings4.GetString(-194590467), MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }
                    // While this flag is set, notifications from the rebuild neither raise
                    // MappingChanged step by step nor mirror back onto changedEntry.
                    this.isUpdatingTargets = true;
                        // The old targets are copied to a list before ClearTargets so they can be
                        // restored.
                        var previousTargets = symmetricEntry.Targets.ToList();
                        symmetricEntry.ClearTargets();
                        foreach (BoneMapTarget target in changedEntry.Targets)
                        {
                            string symmetricBoneName = this.GetSymmetricBoneName(target.BoneName);
                            if (symmetricBoneName != null)
                            {
                                // Each mirrored target copies the source target's swing and twist
                                // weights; targets without a mirror are skipped, e.g. targets A
                                // and C where only A mirrors to B give a single target B.
                                symmetricEntry.AddTarget(delegate(BoneMapTarget node)
                                {
                                    node.BoneName = symmetricBoneName;
                                    node.SwingWeight = target.SwingWeight;
                                    node.TwistWeight = target.TwistWeight;
                                });
                            }
                        }
                        // If no target had a mirror, the old targets are added back instead of
                        // leaving the entry without the targets it had.
                        if (symmetricEntry.Targets.Count == 0)
                        {
                            foreach (BoneMapTarget previousTarget in previousTargets)
                            {
                                symmetricEntry.AddTarget(delegate(BoneMapTarget node)
                                {
                                    node.BoneName = previousTarget.BoneName;
                                    node.SwingWeight = previousTarget.SwingWeight;
                                    node.TwistWeight = previousTarget.TwistWeight;
                                });
                            }
                        }
                        // Cleared before raising the event so later edits are handled again;
                        // MappingChanged fires once for the whole pass.
                        this.isUpdatingTargets = false;
                        EventHandler handler;

                        if ((handler = this.MappingChanged) != null)
                        {
                            handler(this, EventArgs.Empty);
                        }
                }
            }
        }
        
        private string GetSymmetricBoneName(string boneName)
        {
            // TargetBoneNames and SymmetricTargetBoneNames are parallel lists: if
            // TargetBoneNames[2] is A and SymmetricTargetBoneNames[2] is B, A maps to B; matching
            // is exact and stops at the first hit.
            for (int i = 0; i < this.GetBoneMap().TargetBoneNames.Count; i++)
            {
                if (this.GetBoneMap().TargetBoneNames[i] == boneName)
                {
                    string symmetricName = this.GetBoneMap().SymmetricTargetBoneNames[i];
                    // A null or empty mirror means the bone has none; the loop stops and null is
                    // returned instead of checking later duplicates.
                    if (string.IsNullOrEmpty(symmetricName))
                    {
                        break;
                    }
                    return symmetricName;
                }
            }
            return null;
        }
        
        private void AddEmptyTarget(BoneMapEntry entry)
        {
            // Entries outside the current map, or a call with no map, are ignored.
            if (this.GetBoneMap()?.Contains(entry) == true)
            {
                // AddTarget gets no initializer, so the new target keeps the defaults BoneMapEntry
                // gives it.
                entry.AddTarget(null);
            }
        }
        
        private void RemoveTarget(BoneMapTarget target)
        {
            BoneMapEntry entry = target.OwnerItem;
            // Acts only when the owner entry is in the current map and still lists the target.
            if (this.GetBoneMap()?.Contains(entry) == true && entry.Targets.Contains(target))
            {
                // The last target is renamed to the special name instead of removed, so the entry
                // keeps a target.
                if (entry.Targets.Count == 1)
                {
                    target.BoneName = ResourceStrings4.GetString(-194536323);
                }
                else
                {
                    entry.RemoveTarget(target);
                }
                // With one target left after either branch, its weights reset to 1; e.g. removing
                // one of two targets weighted 0.5 leaves the other at swing 1 and twist 1.
                if (entry.Targets.Count == 1)
                {
                    BoneMapTarget remainingTarget = entry.Targets[0];
                    remainingTarget.SwingWeight = 1f;
                    remainingTarget.TwistWeight = 1f;
                }
            }
        }
        
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Data.BindingExpression binding = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                // Enter pushes the text to its source and Escape reloads it from the source; other
                // keys and unbound boxes are left alone, and the event is not marked handled.
                switch (e.Key)
                {
                case Key.Return:
                    binding.UpdateSource();
                    break;
                case Key.Escape:
                    binding.UpdateTarget();
                    break;
                }
            }
        }
        
        private void OnPickTargetChecked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = (ToggleButton)sender;
            // A three-state toggle can be checked into null; only a true value starts picking.
            if (toggle.IsChecked != true)
            {
                return;
            }
            ListViewItem listItem = ControlHelper.FindVisualAncestor<ListViewItem>(toggle);
            // The row is selected first because that selection change sets CanChangeTargetBone to
            // false and unchecks any earlier toggle; only afterwards is this toggle stored and
            // picking enabled.
            this.boneListView.SelectedItem = listItem.DataContext;
            this.activeTargetToggle = toggle;
            this.CanChangeTargetBone = true;
        }
        
        private void OnPickTargetUnchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = (ToggleButton)sender;
            if (toggle.IsChecked == false)
            {
                // Only unchecking the active toggle ends picking; when
                // OnCanChangeTargetBoneChanged unchecks it, CanChangeTargetBone is already false,
                // so nothing runs again.
                if (ReferenceEquals(toggle, this.activeTargetToggle) && this.CanChangeTargetBone)
                {
                    this.CanChangeTargetBone = false;
                }
            }
        }
        
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding ends pick mode and clears the highlight, so neither carries over when the
            // control is shown again.
            if (!this.IsVisible)
            {
                this.CanChangeTargetBone = false;
                this.HighlightedTargetBoneName = null;
            }
        }
        
        private void OnCanChangeTargetBoneChanged()
        {
            // When picking ends, the active toggle is unchecked and forgotten, so a later target
            // name goes to the current target instead.
            if (!this.CanChangeTargetBone && this.activeTargetToggle != null)
            {
                this.activeTargetToggle.IsChecked = false;
                this.activeTargetToggle = null;
            }
        }
        
        /// <summary>
        /// The incoming value is kept as given, so while picking the changed callback runs and
        /// applies the pick to the active target.
        /// </summary>
        private object CoerceSelectedTargetBoneName(object baseValue)
        {
            return baseValue;
        }
    }
}
