using System;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The command handlers behind the automation pipe, on a path that touches neither the session
    /// nor the dispatcher (neither exists here).
    /// </summary>
    public class CommandHandlerTests
    {
        private static CommandMessage Request(string command)
        {
            return new CommandMessage { Command = command };
        }

        [Fact]
        public void UnknownCommand_FallsThroughToTheBaseHandler_WhichRefusesIt()
        {
            var handler = new AppCommandHandler(null, null);

            var refusal = Assert.Throws<InvalidOperationException>(() => handler.Process(Request("noSuchCommand")));
            Assert.Equal(typeof(CommandHandlerBase), refusal.TargetSite.DeclaringType);
        }
    }
}
