using System.Threading.Tasks;
using zensaNix;
using Xunit;

namespace Tests.zensaNix
{
    public class AsyncDelegateCommandTests
    {
        [Fact]
        public Task Execute_RunsOnceAndDisablesTheCommandUntilTheRunEnds()
        {
            // Off the test's synchronization context, so the run ends as soon as its task does.
            return Task.Run(() =>
            {
                var runs = 0;
                var running = new TaskCompletionSource<int>();
                var command = new AsyncDelegateCommand(() => { runs++; return running.Task; });
                var changes = 0;
                command.CanExecuteChanged += (s, e) => changes++;

                command.Execute(null);
                Assert.True(command.IsExecuting);
                Assert.False(command.CanExecute(null));
                command.Execute(null);
                Assert.Equal(1, runs);

                running.SetResult(0);
                Assert.False(command.IsExecuting);
                Assert.True(command.CanExecute(null));
                Assert.Equal(2, changes);
            });
        }

        [Fact]
        public Task Execute_ReentrantCommandRunsAgainWhileRunning()
        {
            return Task.Run(() =>
            {
                var runs = 0;
                var running = new TaskCompletionSource<int>();
                var command = new AsyncDelegateCommand(() => { runs++; return running.Task; }, null, true);

                command.Execute(null);
                command.Execute(null);

                Assert.Equal(2, runs);
                running.SetResult(0);
                Assert.False(command.IsExecuting);
            });
        }

        [Fact]
        public void Execute_DoesNothingWhenCanExecuteRefuses()
        {
            var runs = 0;
            var allowed = false;
            var command = new AsyncDelegateCommand(() => { runs++; return Task.FromResult(0); }, () => allowed);

            command.Execute(null);
            Assert.False(command.CanExecute(null));
            allowed = true;
            command.Execute(null);

            Assert.True(command.CanExecute(null));
            Assert.Equal(1, runs);
        }
    }
}
