#pragma warning disable 1591

using System;
using System.IO;

namespace App.Mocap {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    internal sealed partial class MainWindow : MocapWindowBase, System.Windows.Markup.IComponentConnector {
        private sealed partial class VideoImportTask : evveTix.MotionCapture.MocapContext.cis {
            public evveTix.MotionCapture.MocapContext.cit ResolveVideoFile(ProjectModel project) {
                while (!System.IO.File.Exists(project.VideoFilePath)) {
                    DialogService.ChoiceDialog dialog = new DialogService.ChoiceDialog();
                    dialog.eyh(adqk);
                    dialog.eyj(ResourceStrings.dve(715614377));
                    dialog.eyn(ResourceStrings.dve(715614399));
                    dialog.eyl(string.Format(ResourceStrings.dve(715614432), project.VideoFilePath));
                    dialog.eyp(DialogService.gv.adqn);
                    dialog.eyw().Add(DialogService.ChoiceItem.exw(ResourceStrings.dve(715614518), ResourceStrings.dve(715614542)));
                    dialog.eyw().Add(new DialogService.ChoiceItem(ResourceStrings.dve(715614597), ResourceStrings.dve(715614620)));
                    dialog.eyw().Add(new DialogService.ChoiceItem(ResourceStrings.dve(715540742), ResourceStrings.dve(715538329)));
                    DialogService.ChoiceDialog prompt = dialog;
                    string separator = Path.DirectorySeparatorChar.ToString();
                    string projectVideoPath = (Path.GetDirectoryName(project.ProjectPath) + separator + project.VideoFileName);
                    bool projectVideoExists;
                    if ((projectVideoExists = File.Exists(projectVideoPath))) {
                        prompt.eyw().Insert(0, new DialogService.ChoiceItem(ResourceStrings.dve(715614721), (ResourceStrings.dve(715614758) + projectVideoPath)));
                    }

                    System.Nullable<int> choice = DialogService.ewr(prompt);
                    if (((projectVideoExists && choice == 0))) {
                        project.VideoFilePath = projectVideoPath;
                        continue;
                    }

                    if (((choice == (projectVideoExists ? 1 : 0)))) {
                        FileOpenDialog fileDialog = FileOpenDialog.abek(baa.sbk, ResourceStrings.dve(715614777));
                        try {
                            fileDialog.abem(project.VideoFileName);
                            if ((true == fileDialog.aber(adqk))) {
                                project.VideoFilePath = Path.GetFullPath(fileDialog.abel());
                            }

                        }

                        finally {
                            if ((fileDialog != null)) {
                                ((System.IDisposable)fileDialog).Dispose();
                            }

                        }
                    }

                    else {
                        if ((choice == ((projectVideoExists ? 1 : 0) + 1))) {
                            return evveTix.MotionCapture.MocapContext.cit.adqm;
                        }

                        return evveTix.MotionCapture.MocapContext.cit.adql;
                    }
                }

                return evveTix.MotionCapture.MocapContext.cit.adqk;
            }

            public bool ProbeVideo(string path) {
                DialogService.ChoiceDialog dialog = new DialogService.ChoiceDialog();
                dialog.eyh(adqk);
                dialog.eyj(ResourceStrings.dve(715614823));
                dialog.eyn(ResourceStrings.dve(715614846));
                dialog.eyl(string.Format(ResourceStrings.dve(715614884), path));
                dialog.eyp(DialogService.gv.adqm);
                dialog.eyw().Add(DialogService.ChoiceItem.exw(ResourceStrings.dve(715615033), ResourceStrings.dve(715615047)));
                dialog.eyw().Add(new DialogService.ChoiceItem(ResourceStrings.dve(715540742), ResourceStrings.dve(715538329)));

                return 0 == DialogService.ewr(dialog);
            }

            public bool ShowNotice(string message) {
                DialogService.ewo(ResourceStrings.dve(715614325), btc.ydc());
                return true;
            }

            public void Complete(bool success) {
                adqm.Set();
            }

            public void ReportError(Exception error) {
                ErrorDisplay display = new ErrorDisplay();
                display.Owner = this;
                display.Error = error;
                adqk.Dispatcher.BeginInvoke(new System.Action(display.ShowError), System.Array.Empty<object>());
            }

            internal sealed class ErrorDisplay {
                public App.Mocap.MainWindow.VideoImportTask Owner;
                public System.Exception Error;
                internal void ShowError() {
                    DialogService.ewm(Owner.adqk, ResourceStrings.dve(715614325), (ResourceStrings.dve(715614342) + Owner.adql + ResourceStrings.dve(715562327) + System.Environment.NewLine + cytaRia.ExceptionExtensions.UnwrapOne(Error).Message));
                }

            }

        }

        private sealed partial class ShortcutHandler {
            private readonly App.Mocap.MainWindow mainWindow;
            private readonly System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> shortcuts;
            public ShortcutHandler(App.Mocap.MainWindow window) {
                if (window == null) {
                    throw new ArgumentNullException(ResourceStrings.dve(715614312));
                }

                this.mainWindow = window;
                this.shortcuts = this.CreateShortcuts();
                System.Windows.Input.Keyboard.AddPreviewKeyDownHandler(window, new System.Windows.Input.KeyEventHandler(this.OnPreviewKeyDown));
            }

            private System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> CreateShortcuts() {
                System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>> map = new System.Collections.Generic.Dictionary<System.Windows.Input.ModifierKeys, System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>>();
                map.Add(System.Windows.Input.ModifierKeys.None, this.CreatePlainShortcuts());
                map.Add(System.Windows.Input.ModifierKeys.Shift, this.CreateShiftShortcuts());
                map.Add(System.Windows.Input.ModifierKeys.Control, this.CreateControlShortcuts());
                return map;
            }

            private System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> CreatePlainShortcuts() {
                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> map = new System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>();
                map.Add(System.Windows.Input.Key.Space, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrm));
                map.Add(System.Windows.Input.Key.OemPeriod, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnPeriodKey));
                map.Add(System.Windows.Input.Key.OemQuestion, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnQuestionKey));
                map.Add(System.Windows.Input.Key.OemComma, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnCommaKey));
                map.Add(System.Windows.Input.Key.M, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnMKey));
                map.Add(System.Windows.Input.Key.S, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    mainWindow.adjp();
                    e.Handled = true;
                }
                ));
                map.Add(System.Windows.Input.Key.Q, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    if ((mainWindow.adha.IsEnabled && mainWindow.adha.Visibility == System.Windows.Visibility.Visible)) {
                        mainWindow.adha.IsChecked = new bool?(true);
                    }

                    e.Handled = true;
                }
                ));
                map.Add(System.Windows.Input.Key.W, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnWKey));
                map.Add(System.Windows.Input.Key.E, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnEKey));
                map.Add(System.Windows.Input.Key.I, new System.Action<System.Windows.Input.KeyEventArgs>(this.SetRegionBegin));
                map.Add(System.Windows.Input.Key.O, new System.Action<System.Windows.Input.KeyEventArgs>(this.SetRegionEnd));
                map.Add(System.Windows.Input.Key.Oem4, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    if (mainWindow.adgh.ProjectDescriptor.__na3c14b2ac575a07c9cce2a4d()) {
                        mainWindow.adgh.Scene.hti();
                        e.Handled = true;
                    }

                }
                ));
                map.Add(System.Windows.Input.Key.Oem6, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    if (mainWindow.adgh.ProjectDescriptor.__na3c14b2ac575a07c9cce2a4d()) {
                        mainWindow.adgh.Scene.htj();
                        e.Handled = true;
                    }

                }
                ));
                map.Add(System.Windows.Input.Key.D1, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrp));
                map.Add(System.Windows.Input.Key.D2, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    adro(e, 2);
                }
                ));
                map.Add(System.Windows.Input.Key.D3, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrr));
                map.Add(System.Windows.Input.Key.D4, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    adro(e, 4);
                }
                ));
                map.Add(System.Windows.Input.Key.D5, new System.Action<System.Windows.Input.KeyEventArgs>(delegate (System.Windows.Input.KeyEventArgs e) {
                    adro(e, 5);
                }
                ));
                map.Add(System.Windows.Input.Key.D6, new System.Action<System.Windows.Input.KeyEventArgs>(this.adru));
                map.Add(System.Windows.Input.Key.D7, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrv));
                map.Add(System.Windows.Input.Key.D8, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrw));
                map.Add(System.Windows.Input.Key.D9, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrx));
                return map;
            }

            private System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> CreateShiftShortcuts() {
                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> map = new System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>();
                map.Add(System.Windows.Input.Key.Oem4, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnShiftOpenBracket));
                map.Add(System.Windows.Input.Key.Oem6, new System.Action<System.Windows.Input.KeyEventArgs>(this.OnShiftCloseBracket));
                return map;
            }

            private System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> CreateControlShortcuts() {
                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> map = new System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>>();
                map.Add(System.Windows.Input.Key.Space, new System.Action<System.Windows.Input.KeyEventArgs>(this.adrn));
                return map;
            }

            private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
                if ((this.mainWindow.adgh is null )) {
                    return;
                }

                {
                    System.Windows.Controls.TextBox textBox;
                    if ((((textBox = (System.Windows.Input.Keyboard.FocusedElement as System.Windows.Controls.TextBox))) is object && textBox.IsEnabled)) {
                        return;
                    }

                }

                {
                    System.Windows.Controls.ComboBox comboBox;
                    if (((comboBox = (System.Windows.Input.Keyboard.FocusedElement as System.Windows.Controls.ComboBox)) is object && comboBox.IsEnabled)) {
                        if (comboBox.IsEditable) {
                            return;
                        }

                    }

                }

                System.Collections.Generic.Dictionary<System.Windows.Input.Key, System.Action<System.Windows.Input.KeyEventArgs>> keyMap;
                System.Action<System.Windows.Input.KeyEventArgs> handler;
                if ((this.shortcuts.TryGetValue(System.Windows.Input.Keyboard.Modifiers, out keyMap) && keyMap.TryGetValue(e.Key, out handler))) {
                    handler(e);
                }

            }

            private void OnShiftCloseBracket(System.Windows.Input.KeyEventArgs e) {
                if ((this.mainWindow.adgh.ProjectDescriptor.__na3c14b2ac575a07c9cce2a4d())) {
                    this.mainWindow.adgh.Scene.htl();
                    e.Handled = true;
                }

            }

            private void OnShiftOpenBracket(System.Windows.Input.KeyEventArgs e) {
                if ((this.mainWindow.adgh.ProjectDescriptor.__na3c14b2ac575a07c9cce2a4d())) {
                    this.mainWindow.adgh.Scene.htm();
                    e.Handled = true;
                }

            }

            private void SetRegionEnd(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adgh.Project.RegionOfInterest.SetEndFrame(this.mainWindow.adgh.CurrentFrame);
                e.Handled = true;
            }

            private void SetRegionBegin(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adgh.Project.RegionOfInterest.SetBeginFrame(this.mainWindow.adgh.CurrentFrame);
                e.Handled = true;
            }

            private void OnEKey(System.Windows.Input.KeyEventArgs e) {
                if ((this.mainWindow.adhc.IsEnabled && this.mainWindow.adhc.Visibility == System.Windows.Visibility.Visible)) {
                    this.mainWindow.adhc.IsChecked = new bool?(true);
                }

                e.Handled = true;
            }

            private void OnWKey(System.Windows.Input.KeyEventArgs e) {
                if ((this.mainWindow.adhb.IsEnabled && this.mainWindow.adhb.Visibility == System.Windows.Visibility.Visible)) {
                    this.mainWindow.adhb.IsChecked = new bool?(true);
                }

                e.Handled = true;
            }

            private void OnMKey(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adjd(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }

            private void OnCommaKey(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adje(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }

            private void OnQuestionKey(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adjg(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }

            private void OnPeriodKey(System.Windows.Input.KeyEventArgs e) {
                this.mainWindow.adjf(this, new System.Windows.RoutedEventArgs());
                e.Handled = true;
            }

        }

    }
}

#pragma warning restore 1591
