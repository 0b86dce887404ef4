using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using System.Diagnostics;
using cytaRia;
using zensaNix;

namespace App.Shell
{
    internal sealed partial class MainWindow : NotifyingWindow, IComponentConnector
    {
        private void RedoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = xsd != null && xsd.IsRedoAvailable;
            e.Handled = true;
        }

        private void RefreshDocument()
        {
            if (xsd != null)
            {
                xsd.rzm();
            }
        }

        private void IgnoredMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RestoreSidePanelWidth()
        {
            int column = Grid.GetColumn(xtj);
            Grid grid = (Grid)xtj.Parent;
            GridLength currentWidth = grid.ColumnDefinitions[column].Width;
            int defaultWidth = (int)currentWidth.Value;
            grid.ColumnDefinitions[column].Width = new GridLength(
                RegistryHelper.RestoreInt32Value(ResourceLookup.tid(913237153), defaultWidth));
        }

        private void LayoutGrid_LayoutUpdated(object sender, EventArgs e)
        {
            if (xtj != null)
            {
                int column = Grid.GetColumn(xtj);
                Grid grid = xtj.Parent as Grid;
                if (grid != null && grid.ColumnDefinitions != null && grid.ColumnDefinitions.Count > column)
                {
                    int width = (int)grid.ColumnDefinitions[column].ActualWidth;
                    RegistryHelper.StoreValueForCurrentUser(ResourceLookup.tid(913237153), width);
                }
            }
        }

        private void LayoutGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                Grid grid = (Grid)sender;
                ColumnDefinition sideColumn = grid.ColumnDefinitions[1];
                double minWidth = grid.ColumnDefinitions[1].MinWidth;
                Size newSize = e.NewSize;
                sideColumn.MaxWidth = Math.Max(minWidth, newSize.Width / 2d);
            }
        }

        private void DispatchedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            object[] args = new object[3];
            args[0] = this;
            args[1] = sender;
            args[2] = e;
            MessageDispatcher dispatcher = HostRegistry.see();
            Stream stream = HostRegistry.sef();
            dispatcher.eiv(stream, "8%`h_GB\\7T", args);
        }

        private void SyncRecentFiles()
        {
            WindowsRecentFilesList.Sync(RecentFilesSource.dsj());
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId,
            object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((CommandBinding)(target)).Executed += xvm;
                    return;
                case 2:
                    ((CommandBinding)(target)).Executed += xvq;
                    return;
                case 3:
                    ((CommandBinding)(target)).Executed += xwg;
                    ((CommandBinding)(target)).CanExecute += xyk;
                    return;
                case 4:
                    ((CommandBinding)(target)).Executed += xwi;
                    ((CommandBinding)(target)).CanExecute += xyl;
                    return;
                case 5:
                    ((CommandBinding)(target)).Executed += xwk;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 6:
                    ((CommandBinding)(target)).Executed += xwj;
                    return;
                case 7:
                    ((CommandBinding)(target)).Executed += xwm;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 8:
                    ((CommandBinding)(target)).Executed += xwn;
                    ((CommandBinding)(target)).CanExecute += xwo;
                    return;
                case 9:
                    ((CommandBinding)(target)).Executed += xwt;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 10:
                    ((CommandBinding)(target)).Executed += xwu;
                    ((CommandBinding)(target)).CanExecute += xyn;
                    return;
                case 11:
                    ((CommandBinding)(target)).Executed += xwv;
                    ((CommandBinding)(target)).CanExecute += xyn;
                    return;
                case 12:
                    ((CommandBinding)(target)).Executed += xww;
                    ((CommandBinding)(target)).CanExecute += xyn;
                    return;
                case 13:
                    ((CommandBinding)(target)).Executed += xwx;
                    ((CommandBinding)(target)).CanExecute += xyo;
                    return;
                case 14:
                    ((CommandBinding)(target)).Executed += xwy;
                    ((CommandBinding)(target)).CanExecute += xyo;
                    return;
                case 15:
                    ((CommandBinding)(target)).Executed += xzu;
                    ((CommandBinding)(target)).CanExecute += xyo;
                    return;
                case 16:
                    ((CommandBinding)(target)).Executed += xzs;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 17:
                    ((CommandBinding)(target)).Executed += xwz;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 18:
                    ((CommandBinding)(target)).Executed += xxa;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 19:
                    ((CommandBinding)(target)).Executed += xxb;
                    ((CommandBinding)(target)).CanExecute += xym;
                    return;
                case 20:
                    ((CommandBinding)(target)).Executed += yad;
                    ((CommandBinding)(target)).CanExecute += yag;
                    return;
                case 21:
                    ((CommandBinding)(target)).Executed += yae;
                    ((CommandBinding)(target)).CanExecute += RedoCommand_CanExecute;
                    return;
                case 22:
                    ((CommandBinding)(target)).Executed += xxf;
                    return;
                case 23:
                    ((CommandBinding)(target)).Executed += xyd;
                    return;
                case 24:
                    ((CommandBinding)(target)).Executed += xva;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 25:
                    ((CommandBinding)(target)).Executed += xvb;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 26:
                    ((CommandBinding)(target)).Executed += xvj;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 27:
                    ((CommandBinding)(target)).Executed += xyc;
                    ((CommandBinding)(target)).CanExecute += xuz;
                    return;
                case 28:
                    ((CommandBinding)(target)).Executed += xyb;
                    ((CommandBinding)(target)).CanExecute += xuz;
                    return;
                case 29:
                    ((CommandBinding)(target)).Executed += xxz;
                    ((CommandBinding)(target)).CanExecute += xuz;
                    return;
                case 30:
                    ((CommandBinding)(target)).Executed += xvi;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 31:
                    ((CommandBinding)(target)).Executed += xyp;
                    return;
                case 32:
                    ((CommandBinding)(target)).Executed += xvk;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 33:
                    ((CommandBinding)(target)).Executed += xvl;
                    ((CommandBinding)(target)).CanExecute += xuy;
                    return;
                case 34:
                    xso = ((Menu)(target));
                    return;
                case 35:
                    ((MenuItem)(target)).SubmenuOpened += xvo;
                    return;
                case 36:
                    ((MenuItem)(target)).Click += xwh;
                    return;
                case 37:
                    ((MenuItem)(target)).Click += IgnoredMenuItem_Click;
                    return;
                case 38:
                    ((MenuItem)(target)).SubmenuOpened += xwl;
                    return;
                case 39:
                    ((MenuItem)(target)).Click += xxj;
                    return;
                case 40:
                    ((MenuItem)(target)).Click += xwq;
                    return;
                case 41:
                    ((MenuItem)(target)).Click += xyr;
                    return;
                case 42:
                    ((MenuItem)(target)).SubmenuOpened += xzq;
                    return;
                case 43:
                    ((MenuItem)(target)).Click += xxd;
                    return;
                case 44:
                    ((MenuItem)(target)).Click += xxe;
                    return;
                case 45:
                    xsp = ((MenuItem)(target));
                    return;
                case 46:
                    ((MenuItem)(target)).Click += xxs;
                    return;
                case 47:
                    ((MenuItem)(target)).Click += xzn;
                    return;
                case 48:
                    ((MenuItem)(target)).Click += xzo;
                    return;
                case 49:
                    ((MenuItem)(target)).Click += xzp;
                    return;
                case 50:
                    ((MenuItem)(target)).Click += xxt;
                    return;
                case 51:
                    ((MenuItem)(target)).Click += xyz;
                    return;
                case 52:
                    ((MenuItem)(target)).Click += xza;
                    return;
                case 53:
                    ((MenuItem)(target)).Click += xzb;
                    return;
                case 54:
                    ((MenuItem)(target)).Click += xzc;
                    return;
                case 55:
                    ((MenuItem)(target)).Click += xzd;
                    return;
                case 56:
                    ((MenuItem)(target)).Click += xze;
                    return;
                case 57:
                    ((MenuItem)(target)).Click += xzf;
                    return;
                case 58:
                    ((MenuItem)(target)).Click += xzg;
                    return;
                case 59:
                    ((MenuItem)(target)).Click += xzh;
                    return;
                case 60:
                    ((MenuItem)(target)).Click += xxv;
                    return;
                case 61:
                    ((MenuItem)(target)).Click += xxu;
                    return;
                case 62:
                    ((MenuItem)(target)).Click += xxg;
                    return;
                case 63:
                    ((MenuItem)(target)).Click += xxh;
                    return;
                case 64:
                    ((MenuItem)(target)).Click += xxi;
                    return;
                case 65:
                    ((MenuItem)(target)).Click += DispatchedMenuItem_Click;
                    return;
                case 66:
                    xsq = ((Button)(target));
                    return;
                case 67:
                    xsr = ((ContextMenu)(target));
                    xsr.Opened += xvo;
                    return;
                case 68:
                    xss = ((Button)(target));
                    return;
                case 69:
                    ((MenuItem)(target)).Click += xwh;
                    return;
                case 70:
                    xst = ((Button)(target));
                    return;
                case 71:
                    xsu = ((RadioButton)(target));
                    xsu.Checked += xvc;
                    return;
                case 72:
                    xsv = ((RadioButton)(target));
                    xsv.Checked += xve;
                    return;
                case 73:
                    xsw = ((RadioButton)(target));
                    xsw.Checked += xvf;
                    return;
                case 74:
                    xsx = ((RadioButton)(target));
                    xsx.Checked += xvg;
                    return;
                case 75:
                    xsy = ((RadioButton)(target));
                    xsy.Checked += xvh;
                    return;
                case 76:
                    xsz = ((Button)(target));
                    xsz.Click += xxc;
                    return;
                case 77:
                    xta = ((ToolBar)(target));
                    return;
                case 78:
                    xtb = ((ToolBar)(target));
                    return;
                case 79:
                    xtc = ((Button)(target));
                    return;
                case 80:
                    xtd = ((MainToolStrip)(target));
                    return;
                case 81:
                    xte = ((SecondaryToolStrip)(target));
                    return;
                case 82:
                    xtf = ((TextBox)(target));
                    xtf.GotKeyboardFocus += xye;
                    xtf.LostKeyboardFocus += xyf;
                    xtf.KeyDown += xyg;
                    return;
                case 83:
                    ((System.Windows.Controls.Button)(target)).Click += xur;
                    return;
                case 84:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += xus;
                    return;
                case 85:
                    ((System.Windows.Controls.Button)(target)).Click += xuv;
                    return;
                case 86:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += xut;
                    return;
                case 87:
                    ((System.Windows.Controls.Button)(target)).Click += xuu;
                    return;
                case 88:
                    xtg = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 89:
                    ((ContextMenu)(target)).Opened += yaa;
                    return;
                case 90:
                    ((ContextMenu)(target)).Opened += xzz;
                    return;
                case 91:
                    ((System.Windows.Controls.Grid)(target)).LayoutUpdated += LayoutGrid_LayoutUpdated;
                    ((System.Windows.Controls.Grid)(target)).SizeChanged += LayoutGrid_SizeChanged;
                    return;
                case 92:
                    xth = ((System.Windows.Forms.Integration.WindowsFormsHost)(target));
                    return;
                case 93:
                    DropHostPanel dropHost =
                        ((DropHostPanel)(target));
                    xti = dropHost;
                    dropHost.DragEnter += xyv;
                    dropHost.DragDrop += xyu;
                    dropHost.xrn(yac);
                    return;
                case 94:
                    ((System.Windows.Controls.Button)(target)).Click += xuv;
                    return;
                case 95:
                    xtj = ((TabControl)(target));
                    return;
                case 96:
                    xtk = ((TabItem)(target));
                    return;
                case 97:
                    xtl = ((TabItem)(target));
                    return;
                case 98:
                    xtm = ((SceneCameraPanel)(target));
                    return;
                case 99:
                    xtn = ((TabItem)(target));
                    return;
                case 100:
                    xto = ((StackPanel)(target));
                    return;
                case 101:
                    ((System.Windows.Controls.Button)(target)).Click += xxl;
                    return;
                case 102:
                    ((System.Windows.Controls.Button)(target)).Click += xxk;
                    return;
                case 103:
                    xtp = ((PreviewPanel)(target));
                    return;
                case 104:
                    xtq = ((PlaybackPanel)(target));
                    return;
                case 105:
                    xtr = ((TrackPanel)(target));
                    return;
                case 106:
                    xts = ((ClipPanel)(target));
                    return;
                case 107:
                    ((System.Windows.Controls.Slider)(target)).ValueChanged += xxo;
                    return;
                case 108:
                    xtt = ((ZoomPanel)(target));
                    return;
                case 109:
                    ((System.Windows.Controls.Button)(target)).Click += xya;
                    return;
                case 110:
                    ((System.Windows.Controls.Slider)(target)).ValueChanged += xxn;
                    return;
                case 111:
                    ((System.Windows.Controls.Button)(target)).Click += xxw;
                    return;
                case 112:
                    xtu = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    xtu.Click += xxx;
                    return;
                case 113:
                    ((System.Windows.Controls.Button)(target)).Click += xyt;
                    return;
                case 114:
                    xtv = ((TabItem)(target));
                    return;
                case 115:
                    xtw = ((AuxiliaryPanel)(target));
                    return;
                case 116:
                    xtx = ((TabItem)(target));
                    return;
                case 117:
                    xty = ((LibraryPanel)(target));
                    return;
                case 118:
                    xtz = ((TabItem)(target));
                    return;
                case 119:
                    xua = ((TabItem)(target));
                    return;
                case 120:
                    xub = ((TabItem)(target));
                    return;
                case 121:
                    xuc = ((MotionPanel)(target));
                    return;
                case 122:
                    xud = ((TabItem)(target));
                    return;
                case 123:
                    xue = ((InspectorPanel)(target));
                    return;
                case 124:
                    xuf = ((TabItem)(target));
                    return;
                case 125:
                    ((Border)(target)).MouseDown += xxh;
                    return;
                case 126:
                    ((System.Windows.Controls.Button)(target)).Click += xxh;
                    return;
                case 127:
                    xug = ((StatusPanel)(target));
                    return;
            }
            this.xuh = true;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (xuh)
            {
                return;
            }
            xuh = true;
            System.Uri resourceLocater = new System.Uri(
                ResourceLookup.tid(913237134),
                System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate CreateEventDelegate(global::System.Type type, string handler)
        {
            return global::System.Delegate.CreateDelegate(type, this, handler);
        }

        private PowerManagement.Denies GetPowerDenies()
        {
            if ((xsd != null) &&
                xsd.IsPlayingOrProcessing)
            {
                return PowerManagement.Denies.SystemSleep | PowerManagement.Denies.DisplaySleep;
            }
            return PowerManagement.Denies.None;
        }

        private void UpdateDocument()
        {
            xsd.rvl();
        }

        private void ShowError(Exception ex)
        {
            Dialogs.kfg(this, ResourceLookup.tid(913258379), ex.Message);
        }

        private void ApplyHandPose(evveTix.CharacterAnimation.TimelineClip clip,
            dorvoVio.MruList.HandPoseMruListEntry replacement)
        {
            xzv(clip, replacement, true);
        }

        private sealed partial class PoseListBinding : BindableBase
        {
            private readonly MruCollection<dorvoVio.MruList.HandPoseMruListEntry> items;
            private readonly System.Action<evveTix.CharacterAnimation.TimelineClip, dorvoVio.MruList.HandPoseMruListEntry> rebuildMenus;

            public PoseListBinding(MruCollection<dorvoVio.MruList.HandPoseMruListEntry> items,
                System.Action<evveTix.CharacterAnimation.TimelineClip, dorvoVio.MruList.HandPoseMruListEntry> rebuildHandPoseMRUMenus)
            {
                this.items = items;
                this.rebuildMenus = rebuildHandPoseMRUMenus;
            }
        }

        private sealed class SuffixFilter
        {
            public string Suffix;

            public bool MatchesSuffix(string filename)
            {
                return Suffix.EndsWith(filename,
                    StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
