using cytaRia;
using zensaNix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace App.Views
{
    internal sealed partial class MainWindow3 : ObservableDialog, System.Windows.Markup.IComponentConnector
    {
        protected override void OnPreviewMouseDown(MouseButtonEventArgs a)
        {
            FlushProject();
            base.OnPreviewMouseDown(a);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs a)
        {
            FlushProject();
            base.OnPreviewMouseUp(a);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs a)
        {
            FlushProject();
            base.OnPreviewKeyDown(a);
        }

        protected override void OnActivated(EventArgs a)
        {
            Dispatcher.BeginInvoke(
                new Action(FlushProject), DispatcherPriority.Input);
            base.OnActivated(a);
        }

        private void OnUndoRequested(object a, RoutedEventArgs b)
        {
            if (editorSession != null && editorSession.lqw())
            {
                UpdateRadioChecks();
                return;
            }

            Console.Beep();
        }

        private void OnRedoRequested(object a, RoutedEventArgs b)
        {
            if (editorSession != null && editorSession.lqx())
            {
                UpdateRadioChecks();
                return;
            }

            Console.Beep();
        }

        private void UpdateRadioChecks()
        {
            if (editorSession != null && editorSession.Project != null && editorSession.Project.uby() != null)
            {
                int n = 0;
                foreach (var x in cameraToolBar.Items)
                {
                    if (x is RadioButton c)
                    {
                        c.IsChecked = n++ == editorSession.Project.ubh;
                    }
                }
            }
        }

        private void UndoCanExecute(object a, CanExecuteRoutedEventArgs b)
        {
            b.CanExecute = editorSession != null && editorSession.IsUndoAvailable;
            b.Handled = true;
        }

        private void RedoCanExecute(object a, CanExecuteRoutedEventArgs b)
        {
            b.CanExecute = editorSession != null && editorSession.IsRedoAvailable;
            b.Handled = true;
        }

        private void FlushProject()
        {
            if (editorSession != null)
            {
                editorSession.lqy();
            }
        }

        private void OnPrimaryAction(object a, RoutedEventArgs b)
        {
        }

        private void RestoreColumnWidth()
        {
            var midColumn = Grid.GetColumn(aare);
            var grid = (Grid)aare.Parent;
            var width = grid.ColumnDefinitions[midColumn].Width;
            var backupWidth = (int)width.Value;
            grid.ColumnDefinitions[midColumn].Width = new 
                GridLength(cytaRia.RegistryHelper.RestoreInt32Value(
                    StringTable.pxg(1110998015), backupWidth));
        }

        private void SaveColumnWidth(object a, EventArgs b)
        {
            if (aare != null)
            {
                var domain = Grid.GetColumn(aare);
                var grid = aare.Parent as Grid;

                if (grid != null)
                {
                    if (grid.ColumnDefinitions != null && grid.ColumnDefinitions.Count > domain)
                    {
                        var w = (int)grid.ColumnDefinitions[domain].ActualWidth;
                        RegistryHelper.StoreValueForCurrentUser(StringTable.pxg(1110998015), w);
                    }
                }
            }
        }

        private void OnSplitSizeChanged(object a, SizeChangedEventArgs b)
        {
            if (b.WidthChanged)
            {
                var grid = (Grid)a;
                grid.ColumnDefinitions[1].MaxWidth = Math.Max(grid.ColumnDefinitions[1].MinWidth, b.NewSize.Width / 2);
            }
        }

        private void ForwardEventToHost(object a, RoutedEventArgs b)
        {
            var args = new object[] { this, a, b };
            ObjectInvoker invoker = ResourceLocator.oam();
            invoker.hsx(ResourceLocator.oan(), "]2J_4#6tJ=", args);
        }

        private void SyncRecentFiles()
        {
            WindowsRecentFilesList.Sync(recentFiles.fdd());
        }

        private void OnSecondaryAction(object a, RoutedEventArgs b)
        {
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (isInitialized) {
                return;
            }
            isInitialized = true;
            System.Uri resourceLocater =  new System.Uri(StringTable.pxg(1110997968), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
