using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The automation pipe: a client's JSON request goes through PipeMessageServer to a command
    /// processor, and the processor's response comes back as JSON.
    /// </summary>
    public class StartPipeTests
    {
        /// <summary>
        /// Message-mode named pipes and Dispatcher.Invoke with a priority exist only in the .NET
        /// Framework on Windows; Mono refuses both.
        /// </summary>
        public sealed class WindowsFactAttribute : FactAttribute
        {
            public WindowsFactAttribute()
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    Skip = "Needs Windows: message-mode named pipes and Dispatcher.Invoke with a priority.";
            }
        }

        private sealed class RecordingProcessor : IProcessor
        {
            public string LastCommand;
            public Func<CommandRequest, ApiResponse> Handle = request => ApiResponse.CreateSuccess(request.GetCommandName());

            public ApiResponse Process(CommandRequest request)
            {
                LastCommand = request.GetCommandName();
                return Handle(request);
            }
        }

        /// <summary>
        /// Starts a server on a fresh pipe, sends one request as a client and returns the reply.
        /// </summary>
        private static JObject Exchange(IProcessor processor, bool elementsProtected, string request)
        {
            string pipeName = "StartPipeTests." + Guid.NewGuid().ToString("N");
            using (var server = new PipeMessageServer(pipeName, processor, elementsProtected, null))
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                server.StartListening();
                client.Connect(5000);
                client.ReadMode = PipeTransmissionMode.Message;
                var encoding = new UnicodeEncoding(false, false);
                byte[] bytes = encoding.GetBytes(request);
                client.Write(bytes, 0, bytes.Length);
                client.Flush();

                var buffer = new byte[4096];
                var reply = new MemoryStream();
                do
                {
                    int n = client.Read(buffer, 0, buffer.Length);
                    reply.Write(buffer, 0, n);
                }
                while (!client.IsMessageComplete);
                return JObject.Parse(encoding.GetString(reply.ToArray()));
            }
        }

        [WindowsFact]
        public void Request_OverThePipe_ReachesTheProcessor_AndItsResultComesBack()
        {
            var processor = new RecordingProcessor();
            JObject reply = Exchange(processor, false, "{\"command\":\"getAppInfo\",\"arguments\":{}}");

            Assert.Equal("getAppInfo", processor.LastCommand);
            Assert.True((bool)reply["success"]);
            Assert.Equal("getAppInfo", (string)reply["result"]);
        }

        [WindowsFact]
        public void ProtectedServer_RefusesEveryCommand_BeforeTheProcessor()
        {
            var processor = new RecordingProcessor();
            JObject reply = Exchange(processor, true, "{\"command\":\"getAppInfo\"}");

            Assert.Null(processor.LastCommand);
            Assert.False((bool)reply["success"]);
        }

        [WindowsFact]
        public void MalformedRequest_GetsAnError_AndNeverReachesTheProcessor()
        {
            var processor = new RecordingProcessor();
            JObject reply = Exchange(processor, false, "{\"command\":");

            Assert.Null(processor.LastCommand);
            Assert.False((bool)reply["success"]);
        }

        [WindowsFact]
        public void ApplicationException_FromTheProcessor_ReachesTheClientAsItsMessage()
        {
            var processor = new RecordingProcessor { Handle = request => throw new ApplicationException("no project open") };
            JObject reply = Exchange(processor, false, "{\"command\":\"saveProject\"}");

            Assert.False((bool)reply["success"]);
            Assert.Equal("no project open", (string)reply["error"]);
        }

        private sealed class SequenceHandler : DispatcherRunner
        {
            public SequenceHandler() : base(Dispatcher.CurrentDispatcher) { }

            public override ApiResponse Process(CommandRequest request) => throw new NotSupportedException();

            public ApiResponse Run(params Delegate[] steps) => RunAll(steps);
        }

        [WindowsFact]
        public void CommandHandler_RunsItsStepsOnTheDispatcher_AndStopsAtTheFirstFailure()
        {
            var handler = new SequenceHandler();
            int ran = 0;

            ApiResponse result = handler.Run(
                new Action(() => ran++),
                new Func<ApiResponse>(() => { ran++; throw new ApplicationException("frame out of range"); }),
                new Action(() => ran++));

            Assert.Equal(2, ran);
            Assert.False(result.Succeeded);
            Assert.Equal("frame out of range", result.ErrorMessage);
        }

        [WindowsFact]
        public void CommandHandler_ReportsSuccess_WhenEveryStepReturnsNothing()
        {
            var handler = new SequenceHandler();

            ApiResponse result = handler.Run(new Action(() => { }), new Func<ApiResponse>(() => null));

            Assert.True(result.Succeeded);
        }

        [WindowsFact]
        public void CommandHandler_LetsOtherExceptionsThrough_AndRefusesOtherDelegates()
        {
            var handler = new SequenceHandler();

            Assert.Throws<InvalidOperationException>(() => handler.Run(new Action(() => throw new InvalidOperationException())));
            Assert.Throws<InvalidCastException>(() => handler.Run(new Func<int>(() => 1)));
        }
    }
}
