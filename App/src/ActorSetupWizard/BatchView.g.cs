#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace ActorSetupWizard {
    
    
    /// <summary>
    /// BatchView
    /// </summary>
    public sealed partial class BatchView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #line hidden
        
        private System.Windows.Media.Animation.DoubleAnimation runningAnimation;
        
        private object hintSource;
        
        private HintPopup hintPopup;
        
        private bool settingsRestored;
        
        private System.Windows.Controls.ScrollViewer itemsScrollViewer;
        
        private System.Windows.Controls.ItemsControl itemsControl;
        
        private bool _contentLoaded;
        
        public BatchView()
        {
            InitializeComponent();
            MainWindow3 mainWindow = GetMainWindow();
            if (mainWindow != null)
            {
                mainWindow.Closing += OnMainWindowClosing;
            }
        }
        
        private void OnNewClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            viewModel.Clear();
            SaveSettings();
        }
        
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            if (GetViewModel() == null)
            {
                Console.Beep();
                return;
            }
            bool? result;
            string path;
            using (FileImportDialog dialog = FileImportDialog.Create(DialogKeys.Batch, ResourceStrings4.GetString(-1721318930)))
            {
                result = dialog.ShowDialog(GetMainWindow());
                path = dialog.GetFileName();
            }
            if (result == true)
            {
                RunWithPath(path);
            }
        }
        
        internal void RunWithPath(string path)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            try
            {
                using (new BusyCursor())
                {
                    viewModel.Load(path);
                    SaveSettings();
                }
            }
            catch (Exception ex)
            {
                Dialogs.ShowError(ResourceStrings4.GetString(-1721293295), ResourceStrings4.GetString(-1721319018) + path + ResourceStrings4.GetString(-1721274412) + ex.Message);
            }
        }
        
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null || !viewModel.IsNotEmpty)
            {
                Console.Beep();
                return;
            }
            bool? result;
            string path;
            using (FileExportDialog dialog = FileExportDialog.Create(DialogKeys.Batch, ResourceStrings4.GetString(-1721319008)))
            {
                dialog.SetFileName(viewModel.BatchPathname);
                result = dialog.ShowDialog(GetMainWindow());
                path = dialog.GetFileName();
            }
            if (result != true)
            {
                return;
            }
            try
            {
                using (new BusyCursor())
                {
                    viewModel.Save(path);
                    SaveSettings();
                }
            }
            catch (Exception ex)
            {
                Dialogs.ShowError(ResourceStrings4.GetString(-1721293295), ResourceStrings4.GetString(-1721319096) + path + ResourceStrings4.GetString(-1721274412) + ex.Message);
            }
        }
        
        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            CommandChannel channel = ChannelFactory.GetChannel();
            Stream stream = ChannelFactory.GetStream();
            channel.Invoke(stream, "H[9tmIt$[2", new object[] { this, sender, e });
        }
        
        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        
        internal void Refresh()
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            viewModel.Refresh();
            if (viewModel.IsInRecording)
            {
                viewModel.FileInUseResolver = fileName =>
                {
                    BatchViewModel current = GetViewModel();
                    if (current == null)
                    {
                        return false;
                    }
                    bool canSave = current.Session.Project != null && current.Session.Project.CanSave();
                    DialogOptions options = new DialogOptions();
                    options.SetOwner(GetMainWindow());
                    options.SetCaption(ResourceStrings4.GetString(-1721319067));
                    options.SetInstruction(string.Format(ResourceStrings4.GetString(-1721319053), fileName));
                    options.SetContent(ResourceStrings4.GetString(-1721319165));
                    options.GetButtons().Add(DialogButton.CreateDefault(ResourceStrings4.GetString(-1721318688), ResourceStrings4.GetString(-1721318669)));
                    options.GetButtons().Add(new DialogButton(ResourceStrings4.GetString(-1721318843), ResourceStrings4.GetString(-1721318837)));
                    options.GetButtons().Add(new DialogButton(ResourceStrings4.GetString(-1721261605), ResourceStrings4.GetString(-1721261592)));
                    if (!canSave)
                    {
                        options.GetButtons()[0].IsEnabled = false;
                        options.SetFooter(ResourceStrings4.GetString(-1721318895));
                        options.SetFooterIcon(DialogIcon.Warning);
                    }
                    bool? answer;
                    switch (Dialogs.ShowTaskDialog(options))
                    {
                        case 0:
                            answer = true;
                            break;
                        case 1:
                            answer = false;
                            break;
                        default:
                            answer = null;
                            break;
                    }
                    if (answer == true)
                    {
                        GetMainWindow().SelectTabForElement(this);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BatchViewModel model = GetViewModel();
                            if (model != null)
                            {
                                using (new BusyCursor())
                                {
                                    ActionRunner.Run(model.Session.SaveProject, ResourceStrings4.GetString(-1721318486), true, false);
                                }
                            }
                            ResumeRefresh();
                        }), DispatcherPriority.SystemIdle);
                    }
                    return answer;
                };
            }
            SaveSettings();
        }
        
        private Border GetItemBorder(int index)
        {
            if (index >= 0 && index < itemsControl.Items.Count)
            {
                DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
                if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                {
                    return VisualTreeHelper.GetChild(container, 0) as Border;
                }
            }
            return null;
        }
        
        private static BatchItem GetItem(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return null;
            }
            return element.Tag as BatchItem;
        }
        
        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            AnimateMove(sender, -1, item => item != null && item.CanMoveUp, viewModel.MoveUp);
        }
        
        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            AnimateMove(sender, 0, item => item != null && item.CanMoveDown, viewModel.MoveDown);
        }
        
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                Console.Beep();
                return;
            }
            if (runningAnimation == null)
            {
                BatchItem item = GetItem(sender);
                if (item != null)
                {
                    Border border = GetItemBorder(item.GetIndex());
                    if (border != null)
                    {
                        runningAnimation = new DoubleAnimation
                        {
                            From = 1.0,
                            To = 0.0,
                            AccelerationRatio = 0.5,
                            Duration = new Duration(TimeSpan.FromSeconds(0.3))
                        };
                        runningAnimation.Completed += delegate
                        {
                            viewModel.Remove(item);
                            runningAnimation = null;
                        };
                        border.BeginAnimation(UIElement.OpacityProperty, runningAnimation);
                        border.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation
                        {
                            From = border.ActualHeight,
                            To = 0.0,
                            AccelerationRatio = runningAnimation.AccelerationRatio,
                            Duration = runningAnimation.Duration
                        });
                        return;
                    }
                }
            }
            Console.Beep();
        }
        
        private void AnimateMove(object sender, int offset, Func<BatchItem, bool> canMove, Action<BatchItem> move)
        {
            if (runningAnimation == null)
            {
                BatchItem item = GetItem(sender);
                if (item != null && canMove(item))
                {
                    int index = item.GetIndex();
                    if (index >= 0 && index + offset >= 0)
                    {
                        Border border = GetItemBorder(index + offset);
                        if (border != null)
                        {
                            runningAnimation = new DoubleAnimation
                            {
                                From = border.ActualHeight,
                                To = 0.0,
                                AccelerationRatio = 0.5,
                                Duration = new Duration(TimeSpan.FromSeconds(0.3))
                            };
                            runningAnimation.Completed += delegate
                            {
                                move(item);
                                border.BeginAnimation(FrameworkElement.HeightProperty, null);
                                runningAnimation = null;
                            };
                            border.BeginAnimation(FrameworkElement.HeightProperty, runningAnimation);
                            return;
                        }
                    }
                }
            }
            Console.Beep();
        }
        
        private void OnParameterMenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                BatchItem item = GetItem(menuItem);
                if (item != null)
                {
                    string key = menuItem.ToolTip as string;
                    if (!string.IsNullOrEmpty(key))
                    {
                        BatchViewModel viewModel = GetViewModel();
                        if (viewModel != null)
                        {
                            viewModel.ApplyParameter(item, key);
                            return;
                        }
                    }
                }
            }
            Console.Beep();
        }
        
        private void OnOutputProjectClick(object sender, RoutedEventArgs e)
        {
            BatchItem item = GetItem(sender);
            BatchViewModel viewModel = GetViewModel();
            if (item == null || viewModel == null)
            {
                Console.Beep();
                return;
            }
            bool? result;
            string path;
            using (FileExportDialog dialog = FileExportDialog.Create((cytaRia.FileType)FileTypes2.Projects.MatchExtension(item.OutputProjectPathname), ResourceStrings4.GetString(-1721318585)))
            {
                dialog.SetOverwritePrompt(false);
                dialog.SetFileName(item.OutputProjectPathname);
                result = dialog.ShowDialog(GetMainWindow());
                path = dialog.GetFileName();
            }
            if (result == true)
            {
                viewModel.SetOutputProjectPathname(item, path);
            }
        }
        
        private void OnShowDetailsClick(object sender, RoutedEventArgs e)
        {
            ShowHint(sender, item => item.Details);
        }
        
        private void OnShowMessageClick(object sender, RoutedEventArgs e)
        {
            ShowHint(sender, item => item.Message);
        }
        
        private void OnHintButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender == hintSource && hintPopup == HintPopup.GetCurrent() && hintPopup != null)
            {
                hintPopup.Close();
                hintPopup = null;
                hintSource = null;
                e.Handled = true;
            }
        }
        
        private void ShowHint(object sender, Func<BatchItem, string> getText)
        {
            Button button = sender as Button;
            BatchItem item = GetItem(sender);
            if (button == null || item == null)
            {
                Console.Beep();
                return;
            }
            string text = getText(item);
            hintSource = sender;
            TextBlock content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
            hintPopup = HintPopup.Show(button, content, evveTix.Hint.HintPosition.Auto, itemsScrollViewer.ActualWidth, false);
        }
        
        private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string path = e.Uri.LocalPath;
            MainWindow3 mainWindow = GetMainWindow();
            if (!string.IsNullOrEmpty(path) && mainWindow != null && new FileInfo(path).Exists)
            {
                mainWindow.OpenFile(path);
                return;
            }
            Console.Beep();
        }
        
        private BatchViewModel GetViewModel()
        {
            return DataContext as BatchViewModel;
        }
        
        private MainWindow3 GetMainWindow()
        {
            if (Application.Current == null)
            {
                return null;
            }
            return Application.Current.MainWindow as MainWindow3;
        }
        
        private void SaveSettings()
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel == null)
            {
                return;
            }
            AppSettings settings = viewModel.GetSettings();
            try
            {
                cytaRia.RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-1721318530), settings.BatchPathname ?? string.Empty);
                cytaRia.RegistryHelper.StoreValueForCurrentUser(ResourceStrings4.GetString(-1721318634), settings.GetLastDirectory() ?? string.Empty);
            }
            catch (Exception)
            {
            }
        }
        
        private bool RestoreSettings()
        {
            BatchViewModel viewModel = GetViewModel();
            if (viewModel != null)
            {
                try
                {
                    AppSettings settings = new AppSettings();
                    settings.BatchPathname = cytaRia.RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-1721318530), string.Empty);
                    settings.SetLastDirectory(cytaRia.RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-1721318634), string.Empty));
                    viewModel.ApplySettings(settings);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!settingsRestored)
            {
                settingsRestored = RestoreSettings();
            }
        }
        
        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixmeDex;component/views/batch/dje_zxsbayffh78d9wu8gadak45s52uz5xr9ty" +
                    "aq_ejd.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\Batch\BatchView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 13 "..\..\..\Views\Batch\BatchView.xaml"
            ((ActorSetupWizard.BatchView)(target)).DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 32 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnNewClick);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 33 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOpenClick);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 35 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSaveClick);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 49 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 60 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 28 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnActionButtonClick);
            
            #line default
            #line hidden
            return;
            case 8:
            this.itemsScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 9:
            this.itemsControl = ((System.Windows.Controls.ItemsControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 10:
            
            #line 88 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMoveUpClick);
            
            #line default
            #line hidden
            break;
            case 11:
            
            #line 92 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRemoveClick);
            
            #line default
            #line hidden
            break;
            case 12:
            
            #line 105 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMoveDownClick);
            
            #line default
            #line hidden
            break;
            case 13:
            
            #line 117 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.OnHyperlinkRequestNavigate);
            
            #line default
            #line hidden
            break;
            case 14:
            
            #line 126 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(
            (object sender, System.Windows.RoutedEventArgs args) 
            => {
                            System.Windows.Controls.ContextMenu cm = sender as System.Windows.Controls.ContextMenu;
                            if (cm == null)
                            {
                                System.Console.Beep();
                                return;
                            }
                            cm.Items.Clear();
                            ActorEditor btn = cm.PlacementTarget as ActorEditor;
                            if (btn == null)
                            {
                                System.Console.Beep();
                                return;
                            }
                            var procParams = GetItem(btn);
                            if (procParams == null)
                            {
                                System.Console.Beep();
                                return;
                            }
                            var vm = GetViewModel();
                            if (vm == null)
                            {
                                System.Console.Beep();
                                return;
                            }
                            var knownParams = vm.GetKnownParameters(procParams);
                            for (int i = 0; i < knownParams.Length; i++)
                            {
                                var pair = knownParams[i];
                                var menuItem = new System.Windows.Controls.MenuItem()
                                {
                                    Header = pair.Value,
                                    ToolTip = pair.Key,
                                    Tag = procParams
                                };
                                menuItem.Click += new System.Windows.RoutedEventHandler(this.OnParameterMenuItemClick);
                                cm.Items.Add(menuItem);
                            }
            });
            
            #line default
            #line hidden
            break;
            case 15:
            
            #line 167 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Documents.Hyperlink)(target)).RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(this.OnHyperlinkRequestNavigate);
            
            #line default
            #line hidden
            break;
            case 16:
            
            #line 173 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOutputProjectClick);
            
            #line default
            #line hidden
            break;
            case 17:
            
            #line 174 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnShowDetailsClick);
            
            #line default
            #line hidden
            
            #line 174 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHintButtonPreviewMouseDown);
            
            #line default
            #line hidden
            break;
            case 18:
            
            #line 175 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnShowMessageClick);
            
            #line default
            #line hidden
            
            #line 175 "..\..\..\Views\Batch\BatchView.xaml"
            ((System.Windows.Controls.Button)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHintButtonPreviewMouseDown);
            
            #line default
            #line hidden
            break;
            }
        }
        
        private sealed class BusyCursor : IDisposable
        {
            private readonly Cursor previousCursor;
            
            public BusyCursor()
            {
                previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            }
            
            public void Dispose()
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }
    }
}

#pragma warning restore 1591
