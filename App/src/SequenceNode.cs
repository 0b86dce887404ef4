/*
 * Runs child components strictly one after another. Execute starts the first child. Each child's
 * completion advances to the next child, and this node's own handlers are notified after the last
 * child, or at once if the node was stopped. An empty sequence notifies immediately. Recovery
 * mode, Stop and the exception filter are pushed down to every child.
 */
using System;
using System.Collections.Generic;

// Логическое описание одной компоненты(конвееер)
internal class SequenceNode : DispatcherBase
{
    protected int CurrentIndex = 0;
    protected List<DispatcherBase> Children = new List<DispatcherBase>();
    #region Methods

    public bool IsDone() {
        return this.isStopped;
    }

    public virtual void AddChild(DispatcherBase serviceComponent) {
        Children.Add(serviceComponent);
        // Completion of the child drives the chain; the child also receives the node's current
        // exception filter.
        serviceComponent.AddHandler(OnChildCompleted);
        serviceComponent.SetExceptionFilter(GetExceptionFilter());
    }


    public override void EnableRecovery() {
        continueOnError = true;
        foreach (DispatcherBase serviceComponent2 in Children) {
            serviceComponent2.EnableRecovery();
        }
    }

    public override void Execute() {
        if (Children.Count > 0) {
            // The index is reset so that running the node again starts from the first child.
            CurrentIndex = 0;
            Children[CurrentIndex].Execute();
        } else {
            NotifyHandlers();
        }
    }

    protected void OnChildCompleted(object sender, EventArgs e) {
        // With three children, the first two completions start children 1 and 2, and the third
        // completion raises the index to 3 and notifies. If the node is stopped, the next
        // completion notifies without starting another child.
        CurrentIndex++;
        if (CurrentIndex < Children.Count) {
            {
                if (!isStopped) {
                    Children[CurrentIndex].Execute();
                    return;
                }
            }
        }
        NotifyHandlers();
    }

    public override void Stop() {
        base.Stop();
        Children.ForEach(component => component.Stop());
    }

    public override Func<Exception, bool> GetExceptionFilter() {
        return exceptionFilter;
    }

    public override void SetExceptionFilter(Func<Exception, bool> pHandler) {
        exceptionFilter = pHandler;
        Children.ForEach(component => component.SetExceptionFilter(pHandler));
    }

    #endregion
}
