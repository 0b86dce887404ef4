using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;
using dorvoVio.MruList;
using zensaNix.PowerManagement;
using Key = System.Windows.Input.Key;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Shell
{
    internal sealed partial class MainWindow : ShellWindowBase, System.Windows.Markup.IComponentConnector
    {
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            int num = connectionId;
            switch (num)
            {
                case 1:
                    ((CommandBinding) target).Executed += zxx;
                    return;
                case 2:
                    ((CommandBinding) target).Executed += zyb;
                    return;
                case 3:
                    ((CommandBinding) target).Executed += zyr;
                    ((CommandBinding) target).CanExecute += aaaw;
                    return;
                case 4:
                    ((CommandBinding) target).Executed += zyt;
                    ((CommandBinding) target).CanExecute += aaax;
                    return;
                case 5:
                    ((CommandBinding) target).Executed += zyv;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 6:
                    ((CommandBinding) target).Executed += zyu;
                    return;
                case 7:
                    ((CommandBinding) target).Executed += zyx;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 8:
                    ((CommandBinding) target).Executed += zyy;
                    ((CommandBinding) target).CanExecute += zyz;
                    return;
                case 9:
                    ((CommandBinding) target).Executed += zzf;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 10:
                    ((CommandBinding) target).Executed += zzg;
                    ((CommandBinding) target).CanExecute += aaaz;
                    return;
                case 11:
                    ((CommandBinding) target).Executed += zzh;
                    ((CommandBinding) target).CanExecute += aaaz;
                    return;
                case 12:
                    ((CommandBinding) target).Executed += zzi;
                    ((CommandBinding) target).CanExecute += aaaz;
                    return;
                case 13:
                    ((CommandBinding) target).Executed += zzj;
                    ((CommandBinding) target).CanExecute += aaba;
                    return;
                case 14:
                    ((CommandBinding) target).Executed += zzk;
                    ((CommandBinding) target).CanExecute += aaba;
                    return;
                case 15:
                    ((CommandBinding) target).Executed += aacj;
                    ((CommandBinding) target).CanExecute += aaba;
                    return;
                case 16:
                    ((CommandBinding) target).Executed += aach;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 17:
                    ((CommandBinding) target).Executed += zzl;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 18:
                    ((CommandBinding) target).Executed += zzm;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 19:
                    ((CommandBinding) target).Executed += zzn;
                    ((CommandBinding) target).CanExecute += aaay;
                    return;
                case 20:
                    ((CommandBinding) target).Executed += aacs;
                    ((CommandBinding) target).CanExecute += aacv;
                    return;
                case 21:
                    ((CommandBinding) target).Executed += aact;
                    ((CommandBinding) target).CanExecute += aacw;
                    return;
                case 22:
                    ((CommandBinding) target).Executed += zzr;
                    return;
                case 23:
                    ((CommandBinding) target).Executed += aaap;
                    return;
                case 24:
                    ((CommandBinding) target).Executed += zxl;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 25:
                    ((CommandBinding) target).Executed += zxm;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 26:
                    ((CommandBinding) target).Executed += zxu;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 27:
                    ((CommandBinding) target).Executed += aaao;
                    ((CommandBinding) target).CanExecute += zxk;
                    return;
                case 28:
                    ((CommandBinding) target).Executed += aaan;
                    ((CommandBinding) target).CanExecute += zxk;
                    return;
                case 29:
                    ((CommandBinding) target).Executed += aaal;
                    ((CommandBinding) target).CanExecute += zxk;
                    return;
                case 30:
                    ((CommandBinding) target).Executed += zxt;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 31:
                    ((CommandBinding) target).Executed += aabb;
                    return;
                case 32:
                    ((CommandBinding) target).Executed += zxv;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 33:
                    ((CommandBinding) target).Executed += zxw;
                    ((CommandBinding) target).CanExecute += zxj;
                    return;
                case 34:
                    MainMenu = (Menu) target;
                    return;
                case 35:
                    ((MenuItem) target).SubmenuOpened += zxz;
                    return;
                case 36:
                    ((MenuItem) target).Click += zys;
                    return;
                case 37:
                    ((MenuItem) target).Click += aacy;
                    return;
                case 38:
                    ((MenuItem) target).SubmenuOpened += zyw;
                    return;
                case 39:
                    ((MenuItem) target).Click += zzv;
                    return;
                case 40:
                    ((MenuItem) target).Click += zzc;
                    return;
                case 41:
                    ((MenuItem) target).Click += aabd;
                    return;
                case 42:
                    ((MenuItem) target).SubmenuOpened += aacf;
                    return;
                case 43:
                    ((MenuItem) target).Click += zzp;
                    return;
                case 44:
                    ((MenuItem) target).Click += zzq;
                    return;
                case 45:
                    ToolsMenuItem = (MenuItem) target;
                    return;
                case 46:
                    ((MenuItem) target).SubmenuOpened += aabf;
                    ((MenuItem) target).SubmenuClosed += aabg;
                    return;
                case 47:
                    ((MenuItem) target).Click += aabh;
                    return;
                case 48:
                    menuSeparator = (Separator) target;
                    return;
                case 49:
                    ((MenuItem) target).Click += aaae;
                    return;
                case 50:
                    ((MenuItem) target).Click += aacc;
                    return;
                case 51:
                    ((MenuItem) target).Click += aacd;
                    return;
                case 52:
                    ((MenuItem) target).Click += aace;
                    return;
                case 53:
                    ((MenuItem) target).Click += aaaf;
                    return;
                case 54:
                    ((MenuItem) target).Click += aabo;
                    return;
                case 55:
                    ((MenuItem) target).Click += aabp;
                    return;
                case 56:
                    ((MenuItem) target).Click += aabq;
                    return;
                case 57:
                    ((MenuItem) target).Click += aabr;
                    return;
                case 58:
                    ((MenuItem) target).Click += aabs;
                    return;
                case 59:
                    ((MenuItem) target).Click += aabt;
                    return;
                case 60:
                    ((MenuItem) target).Click += aabu;
                    return;
                case 61:
                    ((MenuItem) target).Click += aabv;
                    return;
                case 62:
                    ((MenuItem) target).Click += aabw;
                    return;
                case 63:
                    ((MenuItem) target).Click += aaah;
                    return;
                case 64:
                    ((MenuItem) target).Click += aaag;
                    return;
                case 65:
                    ((MenuItem) target).Click += zzs;
                    return;
                case 66:
                    ((MenuItem) target).Click += zzt;
                    return;
                case 67:
                    ((MenuItem) target).Click += zzu;
                    return;
                case 68:
                    ((MenuItem) target).Click += aadc;
                    return;
                case 69:
                    contextButton = (Button) target;
                    return;
                case 70:
                    contextMenu = (ContextMenu) target;
                    contextMenu.Opened += zxz;
                    return;
                case 71:
                    toolbarButton = (Button) target;
                    return;
                case 72:
                    ((MenuItem) target).Click += zys;
                    return;
                case 73:
                    UndoButton = (Button) target;
                    return;
                case 74:
                    FrontRadioButton = (RadioButton) target;
                    FrontRadioButton.Checked += zxn;
                    return;
                case 75:
                    SideRadioButton = (RadioButton) target;
                    SideRadioButton.Checked += zxp;
                    return;
                case 76:
                    TopRadioButton = (RadioButton) target;
                    TopRadioButton.Checked += zxq;
                    return;
                case 77:
                    PerspectiveRadioButton = (RadioButton) target;
                    PerspectiveRadioButton.Checked += zxr;
                    return;
                case 78:
                    OrthoRadioButton = (RadioButton) target;
                    OrthoRadioButton.Checked += zxs;
                    return;
                case 79:
                    ResetButton = (Button) target;
                    ResetButton.Click += zzo;
                    return;
                case 80:
                    MainToolBar = (ToolBar) target;
                    return;
                case 81:
                    StatusToolBar = (ToolBar) target;
                    return;
                case 82:
                    BackgroundToggleButton = (Button) target;
                    return;
                case 83:
                    timelineControl = (TimelineControl) target;
                    return;
                case 84:
                    PreviewPanel = (PreviewControl) target;
                    return;
                case 85:
                    searchTextBox = (TextBox) target;
                    searchTextBox.GotKeyboardFocus += aaaq;
                    searchTextBox.LostKeyboardFocus += aaar;
                    searchTextBox.KeyDown += aaas;
                    return;
                case 86:
                    ((Button) target).Click += zxc;
                    return;
                case 87:
                    ((RepeatButton) target).Click += zxd;
                    return;
                case 88:
                    ((Button) target).Click += zxg;
                    return;
                case 89:
                    ((RepeatButton) target).Click += zxe;
                    return;
                case 90:
                    ((Button) target).Click += zxf;
                    return;
                case 91:
                    SpeedComboBox = (ComboBox) target;
                    return;
                case 92:
                    ((ContextMenu) target).Opened += aacp;
                    return;
                case 93:
                    ((ContextMenu) target).Opened += aaco;
                    return;
                case 94:
                    ((Grid) target).LayoutUpdated += aada;
                    ((Grid) target).SizeChanged += aadb;
                    return;
                case 95:
                    formsHost = (WindowsFormsHost) target;
                    return;
                case 96:
                    AnimationEditor = (CharacterStageControl) target;
                    AnimationEditor.DragEnter += aabk;
                    AnimationEditor.DragDrop += aabj;
                    AnimationEditor.yrv(aacr);
                    return;
                case 97:
                    ((Button) target).Click += zxg;
                    return;
                case 98:
                    MainTabControl = (TabControl) target;
                    return;
                case 99:
                    SceneTabItem = (TabItem) target;
                    return;
                case 100:
                    TimelineTab = (global::TimelineView) target;
                    return;
                case 101:
                    HandPoseTabItem = (TabItem) target;
                    return;
                case 102:
                    HandPoseTab = (HandPoseView) target;
                    return;
                case 103:
                    SkeletonTabItem = (TabItem) target;
                    return;
                case 104:
                    ToolPanel = (StackPanel) target;
                    return;
                case 105:
                    ((Button) target).Click += zzx;
                    return;
                case 106:
                    ((Button) target).Click += zzw;
                    return;
                case 107:
                    SkeletonTab = (SkeletonView) target;
                    return;
                case 108:
                    ExportTab = (ExportView) target;
                    return;
                case 109:
                    SettingsTab = (SettingsView) target;
                    return;
                case 110:
                    MotionTab = (MotionView) target;
                    return;
                case 111:
                    ((Slider) target).ValueChanged += aaaa;
                    return;
                case 112:
                    ScenePreviewTab = (ScenePreviewView) target;
                    return;
                case 113:
                    ((Button) target).Click += aaam;
                    return;
                case 114:
                    ((Slider) target).ValueChanged += zzz;
                    return;
                case 115:
                    ((Button) target).Click += aaai;
                    return;
                case 116:
                    PlaybackToggleButton = (ToggleButton) target;
                    PlaybackToggleButton.Click += aaaj;
                    return;
                case 117:
                    ((Button) target).Click += aabi;
                    return;
                case 118:
                    PlaybackTabItem = (TabItem) target;
                    return;
                case 119:
                    PlaybackTab = (PlaybackControlView) target;
                    return;
                case 120:
                    CameraTabItem = (TabItem) target;
                    return;
                case 121:
                    CameraTab = (dje_qPFYYPTDPHDW52Y8PM2Y6KD42D9RFABTPKFBBGFC4C6DDT2BENNMA_ejd) target;
                    return;
                case 122:
                    ToolboxTabItem = (TabItem) target;
                    return;
                case 123:
                    FootIkTabItem = (TabItem) target;
                    return;
                case 124:
                    BoneTabItem = (TabItem) target;
                    return;
                case 125:
                    ToolboxTab = (dje_qTAVAH7FX556XDR5WRX8F3LZY8FTAWH9C4WJKAG6A65LKF2ZSJ2FA_ejd) target;
                    return;
                case 126:
                    FootIkTab = (TabItem) target;
                    return;
                case 127:
                    FootIkPanel = (FootIkView) target;
                    return;
                case 128:
                    BoneTab = (TabItem) target;
                    return;
                case 129:
                    ((Border) target).MouseDown += zzt;
                    return;
                case 130:
                    ((Button) target).Click += zzt;
                    return;
                case 131:
                    boneSelectionView = (BoneSelectionView) target;
                    return;
                default:
                    isLoaded = true;
                    return;
            }
        }

        private Denies GetPowerDenies()
        {
            if (sceneViewModel != null)
            {
                if (sceneViewModel.IsPlayingOrProcessing)
                {
                    return Denies.SystemSleep | Denies.DisplaySleep;
                }
            }

            return 0;
        }

        private void ApplyResizeMode()
        {
            ResizeMode = ResizeMode.CanResize;
        }

        private void FlushEdits()
        {
            sceneViewModel.fex();
        }

        private void ShowError(Exception exception)
        {
            MessageDialog.dam(this, ResourceStrings4.GetString(-317459742), exception.UnwrapOne().Message);
        }

        private void AddHandPose(TimelineClip timelineClip, HandPoseMruListEntry handPose)
        {
            aack(timelineClip, handPose, true);
        }

        private void RemoveHandPose(TimelineClip timelineClip, HandPoseMruListEntry handPose)
        {
            aack(timelineClip, handPose, false);
        }

        private sealed class ItemActions
        {
            public MainWindow owner;

            public string itemName;

            public void CopyItem()
            {
                owner.zyd(itemName);
            }

            public void PasteItem()
            {
                owner.zyl(itemName);
            }

            public void ReselectItem()
            {
                owner.ToolboxTab.zre(itemName, null);
            }

            public void MoveItemUp()
            {
                owner.aaac(itemName);
            }

            public void MoveItemDown()
            {
                owner.aaab(itemName);
            }

            public void DeleteItem()
            {
                owner.aaad(itemName);
            }

            public void RenameItem()
            {
                owner.ToolboxTab.zqx(itemName);
            }

            public void DuplicateItem()
            {
                owner.zzy(itemName);
            }

            public void ExportItem()
            {
                owner.aaci(itemName);
            }
        }

        private sealed partial class ShellBinder
        {
            private readonly MainWindow owner;

            private readonly Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> shortcutMap;

            private static Func<object, bool> isButtonEnabled;

            private static Func<object, RadioButton> toRadioButton;

            public ShellBinder(MainWindow owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-317573008));
                }

                this.owner = owner;
                shortcutMap = BuildShortcutMap();
                Keyboard.AddPreviewKeyDownHandler(owner, delegate(object sender, KeyEventArgs args)
                {
                    if (this.owner.sceneViewModel == null)
                    {
                        return;
                    }

                    if (Keyboard.FocusedElement is TextBox textBox && textBox.IsEnabled)
                    {
                        return;
                    }

                    if (Keyboard.FocusedElement is ComboBox comboBox && comboBox.IsEnabled && comboBox.IsEditable)
                    {
                        return;
                    }

                    if (shortcutMap.TryGetValue(Keyboard.Modifiers, out var value) &&
                        value.TryGetValue(args.Key, out var value2))
                    {
                        value2(args);
                    }
                });
            }

            private Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>> BuildShortcutMap()
            {
                return new Dictionary<ModifierKeys, Dictionary<Key, Action<KeyEventArgs>>>
                {
                    {
                        ModifierKeys.None,
                        aaef()
                    },
                    {
                        ModifierKeys.Shift,
                        aaeg()
                    },
                    {
                        ModifierKeys.Control,
                        aaeh()
                    }
                };
            }
        }
    }
}
