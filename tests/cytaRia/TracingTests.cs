using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class TracingTests
    {
        [Fact]
        public void Listener_KeepsTheLatestMessages_AndRaisesEachOne()
        {
            var listener = new AccumulatingTraceListener(2);
            int raised = 0;
            listener.NewMessage += (s, e) => raised++;
            listener.Write("a");
            listener.WriteLine("b {0}");
            listener.Write("c");
            Assert.Equal(3, raised);
            Assert.Equal(new[] { ": b {0}", ": c" }, listener.GetMessages().Select(m => m.Substring(12)).ToArray());

            listener.Filter = new EventTypeFilter(SourceLevels.Warning);
            listener.Write("d");
            Assert.Equal(3, raised);
        }

        [Fact]
        public void TraceWriter_ReachesTheListenerWithTypeThreadAndName()
        {
            var listener = new AccumulatingTraceListener();
            Trace.Listeners.Add(listener);
            try
            {
                var writer = new TraceWriter(typeof(TracingTests));
                string prefix = "[Thread=" + Thread.CurrentThread.ManagedThreadId + "] " + typeof(TracingTests).FullName + ": ";
                writer.Warning("saved {0} of {1}", 1, "{2}");
                writer.Error(new Exception("boom {0}"), "failed {0}");
                writer.Information("{plain}");
                var messages = listener.GetMessages().Select(m => m.Substring(14)).ToArray();
                Assert.Contains("Warning: " + prefix + "saved 1 of {2}", messages);
                Assert.Contains("Error: " + prefix + "failed {0}\n    System.Exception: boom {0}", messages);
                Assert.Contains("Information: " + prefix + "{plain}", messages);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
