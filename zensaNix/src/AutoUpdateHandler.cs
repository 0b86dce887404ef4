using cytaRia;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace zensaNix {
  /// <summary>
  /// Класс, который ассоциирует <see cref="cytaRia.AppVersionManager"/>, и UI.
  /// </summary>
    public class AutoUpdateHandler : DependencyObject {
        private readonly AppVersionManager manager;
        /// <summary>
        /// Non-null only while a check or download runs. The completion handlers dispose it and
        /// reset it to null, and Cancel checks for null before cancelling.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Set by OnAppExiting when the UI is shown at exit. It makes RequestUpdateInstallation
        /// start the download in place instead of raising ExitApp. Every HideUI clears it.
        /// </summary>
        private bool isAppExiting;
        /// <summary>
        /// Set by CheckForUpdateCommand so that the next OnUIReady asks the server again, even when
        /// a newer version is already known. OnUIReady resets it.
        /// </summary>
        private bool forceCheck;
        private bool isInstallationRequested;
        private readonly DelegateCommand checkForUpdateCommand;
        private readonly DelegateCommand confirmUpdateInstallationCommand;
        private readonly DelegateCommand requestUpdateInstallationCommand;
        private readonly DelegateCommand cancelCommand;
        /// <summary>
        /// Starts true, so OnAppExiting offers nothing until a check reports a version available
        /// for the first time. Showing the prompt sets it back to true.
        /// </summary>
        private bool wasUpdatePresentedToUser = true;

        private static readonly DependencyPropertyKey StatusTextKey = DependencyProperty.RegisterReadOnly(
       "StatusText", typeof(string), typeof(AutoUpdateHandler), new PropertyMetadata());

        private static readonly DependencyPropertyKey IsInProgressKey = DependencyProperty.RegisterReadOnly(
       "IsInProgress", typeof(bool), typeof(AutoUpdateHandler),
       new PropertyMetadata(false));

        private static readonly DependencyPropertyKey IsProgressKnownKey = DependencyProperty.RegisterReadOnly(
       "IsProgressKnown", typeof(bool), typeof(AutoUpdateHandler),
       new PropertyMetadata(false));

        private static readonly DependencyPropertyKey ProgressKey = DependencyProperty.RegisterReadOnly(
       "Progress", typeof(double), typeof(AutoUpdateHandler),
       new PropertyMetadata(0d));

        /// <summary>
    /// Обязательный конструктор. Принимает экземпляр <see cref="AppVersionManager"/>, 
    /// с которым работает.
    /// </summary>
        public AutoUpdateHandler(AppVersionManager manager) {
            this.manager = manager;
            this.checkForUpdateCommand = new DelegateCommand(this.CheckForUpdate, null);
            this.confirmUpdateInstallationCommand = new DelegateCommand(this.ConfirmUpdateInstallation, this.CanConfirmUpdateInstallation);
            this.requestUpdateInstallationCommand = new DelegateCommand(this.RequestUpdateInstallation, this.CanRequestUpdateInstallation);
            this.cancelCommand = new DelegateCommand(this.Cancel, null);
        }

        /// <summary>
    /// Текст состояния для UI,
    /// связанного с <see cref="AutoUpdateHandler"/>.
    /// </summary>
        public string StatusText {
            get {
                return (string)GetValue(StatusTextProperty);
            }

            private set {
                SetValue(StatusTextKey, value);
            }
        }

        /// <summary>
    /// Dependency property for <see cref="StatusText"/>.
    /// </summary>
        public static readonly DependencyProperty StatusTextProperty = StatusTextKey.DependencyProperty;

        /// <summary>
    /// Specifies whether some operation requing user attention is currently in progress.
    /// </summary>
    /// <seealso cref="CheckForUpdate"/>
        public bool IsInProgress {
            get {
                return (bool)GetValue(IsInProgressProperty);
            }

            private set {
                SetValue(IsInProgressKey, value);
                // CanRequestUpdateInstallation reads IsInProgress, so the installation commands
                // are re-queried after every change.
                this.UpdateInstallationCommands();
            }
        }

        /// <summary>
    /// Dependency property for <see cref="IsInProgress"/>.
    /// </summary>
        public static readonly DependencyProperty IsInProgressProperty = IsInProgressKey.DependencyProperty;

        /// <summary>
    /// Specifies whether we know exactly how much remains to be completed at the moment.
    /// </summary>
    /// <seealso cref="IsInProgress"/>
    /// <seealso cref="Progress"/>
        public bool IsProgressKnown {
            get {
                return (bool)GetValue(IsProgressKnownProperty);
            }

            private set {
                SetValue(IsProgressKnownKey, value);
            }
        }

        /// <summary>
    /// Dependency property for <see cref="IsProgressKnown"/>.
    /// </summary>
        public static readonly DependencyProperty IsProgressKnownProperty = IsProgressKnownKey.DependencyProperty;

        /// <summary>
    /// Specifies how much of the work is completed.
    /// </summary>
    /// <seealso cref="IsInProgress"/>
    /// <seealso cref="IsProgressKnown"/>
        public double Progress {
            get {
                return (double)GetValue(ProgressProperty);
            }

            private set {
                SetValue(ProgressKey, value);
            }
        }

        /// <summary>
    /// Dependency property for <see cref="Progress"/>.
    /// </summary>
        public static readonly DependencyProperty ProgressProperty = ProgressKey.DependencyProperty;

        /// <summary>
        /// Specifies whether the program should run a new version installer right after exiting.
        /// </summary>
        public bool IsInstallationRequested {
            get {
                this.CheckAccess();

                return this.isInstallationRequested;
            }

            private set {
                this.CheckAccess();

                this.isInstallationRequested = value;
                // CanRequestUpdateInstallation reads this flag, so the commands must be
                // re-queried.
                this.UpdateInstallationCommands();
            }
        }

        public ICommand CheckForUpdateCommand {
            get {
                return this.checkForUpdateCommand;
            }
        }

        /// <summary>
        /// Команда, показывающая пользователю предложение установить доступное обновление.
        /// </summary>
        public ICommand ConfirmUpdateInstallationCommand {
            get {
                return this.confirmUpdateInstallationCommand;
            }
        }

        /// <summary>
        /// Command requesting installation of a new version.
        /// Raises the <see cref="ExitApp"/> event after that.
        /// </summary>
        public ICommand RequestUpdateInstallationCommand {
            get {
                return this.requestUpdateInstallationCommand;
            }
        }

        /// <summary>
        /// Команда отмены текущей операции; скрывает UI.
        /// </summary>
        public ICommand CancelCommand {
            get {
                return this.cancelCommand;
            }
        }

        /// <summary>
    /// Происходит, when the UI associated with the class should become visible.
    /// </summary>
    /// <seealso cref="HideUI"/>
        public event EventHandler<EventArgs> ShowUI;

        /// <summary>
    /// Происходит, when the UI associated with the class should become invisible.
    /// </summary>
    /// <seealso cref="ShowUI"/>
        public event EventHandler<EventArgs> HideUI;

        /// <summary>
    /// Occurs when <see cref="RequestUpdateInstallation"/> is successfully executed.
    /// </summary>
    /// <seealso cref="RequestUpdateInstallationCommand"/>
    /// <seealso cref="OnAppExiting"/>
        public event EventHandler<EventArgs> ExitApp;

        /// <summary>
    /// Обязательный вызов при полной инициализации UI.
    /// </summary>
    /// <seealso cref="ShowUI"/>
    /// <seealso cref="OnAppStarted"/>
        public void OnUIReady() {
            this.CheckAccess();
            // The order matters here. A pending installation request outranks both the prompt and
            // a new check, so showing the UI at exit goes straight to the download.
            if (this.IsInstallationRequested) {
                this.StartDownloadAndInstall();
                return;
            }

            // A known newer version is offered without contacting the server again, unless
            // CheckForUpdateCommand asked for a fresh check.
            if (this.CanConfirmUpdateInstallation() && !this.forceCheck) {
                this.SetUIToConfirmInstallation();
                return;
            }

            // Reset before the check starts, so a later OnUIReady is not forced again.
            this.forceCheck = false;
            this.StartCheckForUpdate();
        }

        /// <summary>
    /// Запускается при старте приложения. Срабатывает проверка наличия обновы. 
    /// </summary>
        public void OnAppStarted() {
            this.CheckAccess();

            // Runs the automatic check on a pool thread. Only a check that ran to completion
            // updates the state, back on the UI thread. A faulted or cancelled check leaves
            // everything unchanged.
            Task.Factory.StartNew(this.manager.AutoCheckForNewerVersionOnServer).ContinueWith(t => {
                if (t.Status == TaskStatus.RanToCompletion) {
                    this.Dispatcher.Invoke(this.AfterCheckForUpdate);
                }
            });
        }

        /// <summary>
    /// Call when the app is about to exit.
    /// </summary>
        public void OnAppExiting() {
            this.CheckAccess();

            // At exit the UI is shown only for a requested installation or for a newer version the
            // user has not seen yet. Setting isAppExiting first makes Request download in place
            // rather than raise ExitApp again.
            if (this.IsInstallationRequested || (this.CanConfirmUpdateInstallation() && !this.wasUpdatePresentedToUser)) {
                this.isAppExiting = true;
                DelegateHelper.RaiseEvent(this, this.ShowUI, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Происходит по завершении проверки наличия новой версии программы.
        /// </summary>
        /// <param name="checkTask">Задача проверки.</param>
        private void OnCheckForUpdateCompleted(Task<bool> checkTask) {
            AppVersionManager manager = this.manager;

            // Runs on the UI thread through Dispatcher.Invoke, after the task has finished. From
            // here on Cancel finds null.
            this.cancellation.Dispose();
            this.cancellation = null;
            this.IsInProgress = false;
            // Runs before the early return, so a cancelled check still refreshes the first-time
            // flag and the command states.
            AfterCheckForUpdate();

            // A cancelled check keeps the old StatusText, because Cancel has already hidden the
            // UI.
            if (checkTask.IsCanceled) {
                return;
            }

            // Availability is tested before the fault. A version already found still leads to the
            // prompt even if the task later failed.
            if (manager.IsNewerVersionAvailable) {
                this.SetUIToConfirmInstallation();
            } else if (checkTask.IsFaulted) {
                this.StatusText = $"An error has occurred:{Environment.NewLine}{checkTask.Exception.Message}";
            } else if (!checkTask.Result) {
                this.StatusText = $"Error accessing the update server.{Environment.NewLine}Check your Internet connection.";
            } else {
                this.StatusText = "There is no new version available.";
            }
        }

        private void OnDownloadFinished(Task<bool> downloadTask) {
            this.cancellation.Dispose();
            this.cancellation = null;
            this.IsInProgress = false;

            // On success the UI is hidden, and a cancelled download hides it as well. A failed
            // download, or a false result, keeps the UI open with a message.
            switch (downloadTask.Status) {
                case TaskStatus.RanToCompletion:
                    if (downloadTask.Result) {
                        this.RaiseHideUI();
                    } else {
                        this.StatusText = "There was an error downloading the installer file.";
                    }

                    break;

                case TaskStatus.Faulted:
                    this.StatusText = $"There was an error downloading the installer file.{Environment.NewLine}{downloadTask.Exception.Message}";
                    break;

                case TaskStatus.Canceled:
                    this.RaiseHideUI();
                    break;
            }
        }

        private void SetUIToConfirmInstallation() {
            this.IsInProgress = false;
            this.StatusText = $"A new version {this.manager.AvailableVersion} is available.{Environment.NewLine}Do you want to download and install it now?";
            // Marks the update as shown, so OnAppExiting will not present it again.
            this.wasUpdatePresentedToUser = true;
        }

        private void StartDownloadAndInstall() {
            this.IsInProgress = true;
            this.IsProgressKnown = true;
            this.Progress = 0;
            this.StatusText = $"Downloading the installer of v{this.manager.AvailableVersion}";

            // Progress<T> is created on the UI thread. Reports are still marshalled by
            // UpdateProgressValue.
            var p = new Progress<double>(this.UpdateProgressValue);
            var cts = this.cancellation = new CancellationTokenSource();
            var ctoken = this.cancellation.Token;
            // Passing the token to StartNew ends a download cancelled before it starts as
            // Canceled, without running it. The continuation runs for every outcome and hands the
            // task of the current download to the UI thread; one replaced by a newer check or
            // download only disposes its own source.
            Task.Factory.StartNew(() => this.manager.DownloadAndRunInstaller(p, ctoken), ctoken)
                .ContinueWith(t => this.Dispatcher.Invoke(() => {
                    if (this.cancellation == cts) {
                        this.OnDownloadFinished(t);
                    } else {
                        cts.Dispose();
                    }
                }));
        }

        private void StartCheckForUpdate() {
            this.IsInProgress = true;
            this.IsProgressKnown = false;
            this.StatusText = "Communicating with the update server";

            var cts = this.cancellation = new CancellationTokenSource();
            var ctoken = this.cancellation.Token;
            
            // Same pattern as the download: the token stops a check that has not started yet, and
            // every outcome of the current check reaches OnCheckForUpdateCompleted on the UI thread.
            // A check replaced by a newer one only disposes its own source.
            Task.Factory.StartNew(() => this.manager.CheckForNewerVersionOnServer(ctoken), ctoken)
                .ContinueWith(t => this.Dispatcher.Invoke(() => {
                    if (this.cancellation == cts) {
                        this.OnCheckForUpdateCompleted(t);
                    } else {
                        cts.Dispose();
                    }
                }));
        }

        private void CheckForUpdate() {
            // A manual check drops any pending installation request and forces a fresh check. The
            // check itself starts when OnUIReady is called.
            this.IsInstallationRequested = false;
            this.forceCheck = true;

            DelegateHelper.RaiseEvent(this, this.ShowUI, EventArgs.Empty);
        }

        private void ConfirmUpdateInstallation() {
            // Re-checked because Execute can be called without a prior CanExecute.
            if (!this.CanConfirmUpdateInstallation()) {
                return;
            }

            // Clearing the request makes OnUIReady show the prompt instead of starting the
            // download.
            this.IsInstallationRequested = false;
            DelegateHelper.RaiseEvent(this, this.ShowUI, EventArgs.Empty);
        }

        private void RequestUpdateInstallation() {
            if (!this.CanRequestUpdateInstallation()) {
                return;
            }

            // Set before branching. If the app exits, a later OnAppExiting shows the UI again and
            // OnUIReady then starts the download.
            this.IsInstallationRequested = true;

            if (this.isAppExiting) {
                this.StartDownloadAndInstall();
            } else {
                this.RaiseHideUI();
                DelegateHelper.RaiseEvent(this, this.ExitApp, EventArgs.Empty);
            }
        }

        private void Cancel() {
            // Null when nothing is running, and the UI is hidden either way. A cancelled task
            // still reaches its completion handler, which disposes the source.
            if (this.cancellation != null) {
                this.cancellation.Cancel();
            }

            this.RaiseHideUI();
        }

        private bool CanConfirmUpdateInstallation() {
            return this.manager.IsNewerVersionAvailable;
        }

        private bool CanRequestUpdateInstallation() {
            // Disabled while a check or download runs, and once installation has been requested.
            return this.manager.IsNewerVersionAvailable && !this.IsInstallationRequested && !this.IsInProgress;
        }
        /// <summary>
        /// Происходит после проверки того, что у нас достуно обновнение версии.
        /// </summary>
        private void AfterCheckForUpdate() {
            // Only a version the user has not seen before clears the presented flag, so
            // OnAppExiting offers it at most once.
            if (this.manager.IsAvailableForTheFirstTime) {
                this.wasUpdatePresentedToUser = false;
            }

            this.UpdateInstallationCommands();
        }

        private void UpdateInstallationCommands() {
            this.confirmUpdateInstallationCommand.InvalidateCanExecute();
            this.requestUpdateInstallationCommand.InvalidateCanExecute();
        }

        private void UpdateProgressValue(double value) {
            // Progress is a dependency property and must be set on its owning thread. Invoke
            // ensures this whichever thread reports.
            this.Dispatcher.Invoke(() => this.Progress = value);
        }

        private void RaiseHideUI() {
            // Any hide ends exit-time mode, so a later Request raises ExitApp again.
            this.isAppExiting = false;
            DelegateHelper.RaiseEvent(this, this.HideUI, EventArgs.Empty);
        }
    }
}
