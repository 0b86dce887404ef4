using cytaRia;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace zensaNix {
  /// <summary>
  /// Represents a command that, when invoked, executes asynchronous delegate.
  /// </summary>
  public class AsyncDelegateCommand : ICommand {
    /// <summary>
    /// A command instance that is permanently disabled.
    /// </summary>
    public static readonly AsyncDelegateCommand UnavailableCommand = new AsyncDelegateCommand(() => Task.FromResult(0), () => false);

    private readonly Func<object, Task> executeAsync;
    private readonly Func<object, bool> canExecute;
    private readonly bool isReentrant;
    private readonly SynchronizationContext syncContext;

    private int executionCount;

    /// <summary>
    /// Creates new reentrant asynchronous delegate command with no parameters.
    /// </summary>
    /// <param name="executeAsync">The method to execute called by <see cref="ICommand.Execute"/>.</param>
    /// <param name="canExecute">The method called by <see cref="ICommand.CanExecute"/> (<see langword="null"/> allows unconditional execution).</param>
    /// <param name="isReentrant">Specifies whether we should execute the command again if it's
    /// <see cref="ICommand.CanExecute"/> while already executing.</param>
    public AsyncDelegateCommand(Func<Task> executeAsync, Func<bool> canExecute = null, bool isReentrant = false)
      : this(
        executeAsync != null ? (object p) => executeAsync() : (Func<object, Task>)null,
        canExecute != null ? (object p) => canExecute() : (Func<object, bool>)null,
        isReentrant)
    {
    }

    /// <summary>
    /// Creates new generic asynchronous delegate command.
    /// </summary>
    /// <param name="executeAsync">The method to execute called by <see cref="ICommand.Execute"/>.</param>
    /// <param name="canExecute">The method called by <see cref="ICommand.CanExecute"/> (<see langword="null"/> allows unconditional execution).</param>
    /// <param name="isReentrant">Specifies whether we should execute the command again if it's
    /// <see cref="ICommand.CanExecute"/> while already executing.</param>
    public AsyncDelegateCommand(Func<object, Task> executeAsync, Func<object, bool> canExecute = null, bool isReentrant = false) {
      this.executeAsync = executeAsync;
      this.canExecute = canExecute;
      this.isReentrant = isReentrant;

      // Captured so that CanExecuteChanged is raised on the creating thread. When there is no
      // context it is null, and events are raised on whichever thread calls InvalidateCanExecute.
      this.syncContext = SynchronizationContext.Current;

      // Goes through the setter, which already raises CanExecuteChanged for a non-reentrant
      // command.
      this.ExecutionCount = 0;
    }

    /// <summary>
    /// Called to invalidate <see cref="ICommand.CanExecuteChanged"/> and reevalute <see cref="ICommand.CanExecute"/> method.
    /// </summary>
    public void InvalidateCanExecute() {
      // Raises the event synchronously when already on the captured context. Otherwise it posts
      // the event there.
      if (this.syncContext == null || this.syncContext.Equals(SynchronizationContext.Current)) {
        DelegateHelper.RaiseEvent(this, this.CanExecuteChanged);
      } else {
        this.syncContext.Post(delegate (object _) { DelegateHelper.RaiseEvent(this, this.CanExecuteChanged); }, null);
      }
    }

    /// <summary>
    /// Whether the command is being executed at the moment.
    /// </summary>
    public bool IsExecuting { get { return this.ExecutionCount > 0; } }

    private int ExecutionCount {
      get {
        return this.executionCount;
      }

      set {
        this.executionCount = value;
        // A reentrant command's CanExecute ignores the count, so no notification is needed.
        if (!this.isReentrant) {
          this.InvalidateCanExecute();
        }
      }
    }

    /// <summary>
    /// Invokes Func{object,bool} canExecute method if presented, returns true if not.
    /// Also unconditionally returns false if command is already in progress
    /// and hasn't been declared reentrant.
    /// </summary>
    /// <param name="parameter">Parameter passed to the canExecute method.</param>
    /// <returns>False if canExecute method returns false or if command is already in progress.</returns>
    public bool CanExecute(object parameter) {
      // canExecute is consulted only when a running execution does not already block the command.
      return (this.isReentrant || !this.IsExecuting) && (this.canExecute == null || this.canExecute(parameter));
    }

    /// <summary>
    /// Occurs whenever <see cref="CanExecute"/> should be called again.
    /// </summary>
    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// When command is executed, this method invokes the asynchronous delegate.
    /// </summary>
    /// <param name="parameter">Parameter passed to the asynchronous delegate.</param>
    public async void Execute(object parameter) {
      // The check is repeated here, so a call during a run is ignored for a non-reentrant command.
      if (this.CanExecute(parameter)) {
        // Incremented before the await so the command disables at once. The finally block
        // re-enables it even when the delegate throws. That exception then surfaces from this
        // async void method on the captured context.
        this.ExecutionCount++;
        try {
          await this.executeAsync(parameter);
        } finally {
          this.ExecutionCount--;
        }
      }
    }
  }
}
