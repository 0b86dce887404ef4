/*
 * Runs a named-pipe server on a background thread that serves one client connection and then ends.
 * Once a client connects, the thread keeps two tasks going: one reads a whole message, passes it
 * to the processor and queues the JSON reply, and one drains the outgoing queue to the pipe.
 * Whichever task finishes is started again while the other keeps running. Replies to reads and
 * messages sent through SendResponse share the queue and its auto-reset event, so only the drain
 * task writes to the pipe. Dispose cancels the shared token, which ends the waits and loops, and
 * then tears down the thread and the stream.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using cytaRia;
using AsyncHelper = cytaRia.DelegateHelper;

internal sealed class PipeMessageServer : IDisposable
{
    /// <summary>
    /// Receives each command that parses and passes the checks; any exception it throws becomes an
    /// error reply.
    /// </summary>
    private readonly IProcessor projector;
    private readonly NamedPipeServerStream pipeStream;
    private readonly Thread controllerThread;
    /// <summary>
    /// When true, every command that parses is refused with an error and never reaches the
    /// processor.
    /// </summary>
    private readonly bool elementsProtected;
    private readonly string password;

    private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

    /// <summary>
    /// EnqueueMessage fills this queue, and ReplyClients empties it.
    /// </summary>
    private readonly ConcurrentQueue<string> messagesToSend = new ConcurrentQueue<string>();

    /// <summary>
    /// Auto-reset, so one wake drains everything queued so far; several enqueues before a wake are
    /// all sent in that one pass.
    /// </summary>
    private readonly AutoResetEvent messagesAvailable = new AutoResetEvent(false);

    private static readonly TraceWriter trace = new TraceWriter(typeof(PipeMessageServer));

    /// <summary>
    /// UTF-16 little-endian with no byte order mark, used for both reading and writing, so the
    /// client must use the same encoding.
    /// </summary>
    private static readonly Encoding Encoding = new UnicodeEncoding(false, false);

    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
    {
        Formatting = Formatting.None,
        NullValueHandling = NullValueHandling.Ignore
    };

    /// <summary>
    /// Volatile because the controller thread, the connection callback and outside callers all read
    /// or write these flags.
    /// </summary>
    private volatile bool disposed;

    private volatile bool clientsConnected;

    private EventHandler clientConnected;

    private EventHandler clientDisconnectedOrTimedOut;

    public bool IsDisposed()
    {
        return disposed;
    }

    public void Dispose()
    {
        if (!disposed)
        {
            // Set before the teardown, so a connection callback that still runs (closing the pipe
            // completes a pending wait) sees disposed and leaves the closed event alone.
            disposed = true;

            tokenSource.Cancel();
            ThreadHelper.JoinOrAbort(controllerThread, 100);
            DisposableHelper.SafeDispose(tokenSource, messagesAvailable, pipeStream);
        }
    }

    public PipeMessageServer(string pipeName, IProcessor projector, bool elementsProtected, string password)
    {
        this.projector = projector;
        this.elementsProtected = elementsProtected;
        this.password = password;

        try
        {
            // Message mode is what lets the read loop use IsMessageComplete to put together
            // messages longer than one buffer. Asynchronous is needed for the Begin/Async calls
            // used here.
            this.pipeStream = new NamedPipeServerStream(
                pipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous);
        }
        catch (IOException)
        {
            throw;
        }
        catch (UnauthorizedAccessException)
        {
            throw;
        }

        this.controllerThread = new Thread(() =>
        {
            // False on cancellation or on a wake with no connection; the thread then returns
            // without raising the connected event.
            if (!WaitForClient())
            {
                return;
            }

            clientsConnected = true;
            AsyncHelper.RaiseEventAsync(this, clientConnected);

            try
            {
                var bytesRead = new byte[4096];
                // A null task means it finished and must be started again on the next pass.
                var readTask = null as Task;
                var queueTask = null as Task;
                // One stream is reused for every read; ReadFromClientAsync clears its length each
                // time.
                using (MemoryStream ms = new MemoryStream())
                {
                    while (pipeStream.IsConnected)
                    {
                        if (readTask == null)
                        {
                            readTask = ReadFromClientAsync(bytesRead, ms);
                        }

                        if (queueTask == null)
                        {
                            queueTask = ReplyClients();
                        }

                        // Only the finished task is replaced. A pending read keeps running while
                        // replies are written, and the other way round. Cancelling the token makes
                        // WaitAny throw OperationCanceledException.
                        var completedIndex = Task.WaitAny(new Task[] { readTask, queueTask }, tokenSource.Token);
                        tokenSource.Token.ThrowIfCancellationRequested();

                        switch (completedIndex)
                        {
                            case 0:
                                // Rethrows any failure of the finished task on this thread, so the
                                // catch blocks below log it and the loop ends.
                                readTask.GetAwaiter().GetResult();
                                readTask = null;
                                break;

                            case 1:
                                queueTask.GetAwaiter().GetResult();
                                queueTask = null;
                                break;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                if (exc is IOException && ((IOException)exc).HResult == -2147024664 /* 0x800700E8 One of the pipe instances is connected */)
                {
                    trace.Information(ResourceStrings4.GetString(-194571110));
                }
                else
                {
                    trace.Warning(exc, ResourceStrings4.GetString(-194571075));
                }
            }
            finally
            {
                // Runs on cancellation, on error and on normal loop exit. Disconnect can find the
                // stream already disposed if Dispose's join returned first.
                try
                {
                    pipeStream.Disconnect();
                }
                catch (ObjectDisposedException)
                {
                }
                // Cleared before the event is raised, so handlers see IsRunning() return false.
                clientsConnected = false;
                AsyncHelper.RaiseEventAsync(this, clientDisconnectedOrTimedOut);
            }
        })
        {
            Name = this.GetType().Name,
            IsBackground = true
        };
    }

    public void StartListening()
    {
        this.controllerThread.Start();
    }

    public bool IsRunning()
    {
        return clientsConnected;
    }

    public void AddConnectedHandler(EventHandler callback)
    {
        // Retries the compare-exchange whenever another thread changed the field between the read
        // and the swap, so concurrent adds and removes are not lost. The other three handler
        // methods use the same loop.
        EventHandler original, value;
        do
        {
            original = this.clientConnected;
            value = (EventHandler)Delegate.Combine(original, callback);
        }
        while (original != Interlocked.CompareExchange(
            ref this.clientConnected, value, original));
    }

    public void RemoveConnectedHandler(EventHandler callback)
    {
        EventHandler original, value;
        do
        {
            original = this.clientConnected;
            // Delegate.Remove drops the last occurrence of callback and leaves the list as it is
            // if the callback is not in it.
            value = (EventHandler)Delegate.Remove(original, callback);
        }
        while (original != Interlocked.CompareExchange(
            ref this.clientConnected, value, original));
    }

    public void AddDisconnectedHandler(EventHandler callback)
    {
        EventHandler original, value;
        do
        {
            original = this.clientDisconnectedOrTimedOut;
            value = (EventHandler)Delegate.Combine(original, callback);
        }
        while (original != Interlocked.CompareExchange(
            ref this.clientDisconnectedOrTimedOut, value, original));
    }

    public void RemoveDisconnectedHandler(EventHandler callback)
    {
        EventHandler original, value;
        do
        {
            original = this.clientDisconnectedOrTimedOut;
            value = (EventHandler)Delegate.Remove(original, callback);
        }
        while (original != Interlocked.CompareExchange(
            ref this.clientDisconnectedOrTimedOut, value, original));
    }

    public void SendResponse(ScriptEvent message)
    {
        // With no client connected, the message is dropped without notice.
        if (this.IsRunning())
        {
            var messageString = SerializeString(message);
            EnqueueMessage(messageString + ResourceStrings4.GetString(-194571135));
        }
    }

    private bool WaitForClient()
    {
        var tokenWaitHandle = tokenSource.Token.WaitHandle;

        using (AutoResetEvent connectEvent = new AutoResetEvent(false))
        {
            try
            {
                // The callback runs on another thread. It sets the event even when
                // EndWaitForConnection fails, so the IsConnected check below tells a real
                // connection apart from a failed one.
                this.pipeStream.BeginWaitForConnection(ar =>
                {
                    try
                    {
                        this.pipeStream.EndWaitForConnection(ar);
                    }
                    catch (ObjectDisposedException)
                    {
                        // for a moment, EndWaitForConnection throws ObjectDisposedException
                    }
                    catch (Exception ex)
                    {
                        trace.Warning(ex, ResourceStrings4.GetString(-194571169));
                    }

                    if (!this.disposed)
                    {
                        connectEvent.Set();
                    }
                }, null);

                // Index 0 means the connect callback fired, and any other index means the token
                // was cancelled.
                if (WaitHandle.WaitAny(new[] { connectEvent, tokenWaitHandle }) != 0)
                {
                    return false;
                }

                // A wake without a connection raises the disconnected-or-timed-out event here,
                // because the thread returns before its own finally block.
                if (!pipeStream.IsConnected)
                {
                    AsyncHelper.RaiseEventAsync(this, clientDisconnectedOrTimedOut);
                    return false;
                }
            }
            finally
            {
                connectEvent?.Dispose();
            }

            return true;
        }
    }

    private async Task ReadFromClientAsync(byte[] bytesRead, MemoryStream ms)
    {
        this.tokenSource.Token.ThrowIfCancellationRequested();

        // Keeps the buffer's capacity and only resets the length. A 10,000-byte message comes in
        // as reads of 4096, 4096 and 1808 bytes until IsMessageComplete.
        ms.SetLength(0);
        // collect a whole message
        do
        {
            var n = await this.pipeStream.ReadAsync(bytesRead, 0, bytesRead.Length, this.tokenSource.Token).ConfigureAwait(false);
            ms.Write(bytesRead, 0, n);
        }
        while (!this.pipeStream.IsMessageComplete && this.pipeStream.IsConnected);

        this.tokenSource.Token.ThrowIfCancellationRequested();

        ms.Position = 0;

        // GetBuffer may be larger than the data, so only the first Length bytes are decoded.
        var messageString = Encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);

        // A client that disconnects partway through a message, or an empty message, gets no reply.
        if (!this.pipeStream.IsConnected || string.IsNullOrEmpty(messageString))
        {
            return;
        }

        // The command runs on the thread pool, away from the read continuation; if the token is
        // cancelled first, this await throws instead.
        var response = await Task.Run(() => GetResultsFromStringMessage(messageString), this.tokenSource.Token).ConfigureAwait(false);

        this.tokenSource.Token.ThrowIfCancellationRequested();

        // The reply is queued rather than written here, so all writes go through ReplyClients in
        // order.
        EnqueueMessage(response + ResourceStrings4.GetString(-194571128));
    }

    /// <summary>
    /// Turns parse failures, missing commands, the protected state and processor exceptions into
    /// serialized error replies instead of throwing. The checks run in that order, so malformed
    /// input gets a parse error even when elementsProtected is set.
    /// </summary>
    private string GetResultsFromStringMessage(string messageString)
    {
        CommandMessage message;
        try
        {
            message = JsonConvert.DeserializeObject<CommandMessage>(messageString);
        }
        catch (JsonException ex)
        {
            trace.Warning(ResourceStrings4.GetString(-194571066), ex.Message, messageString);
            return SerializeString(ApiResponse.CreateError(ResourceStrings4.GetString(-194571034), ex.Message));
        }

        if (message == null || string.IsNullOrEmpty(message.Command))
        {
            return SerializeString(ApiResponse.CreateError(ResourceStrings4.GetString(-194570495)));
        }

        if (elementsProtected)
        {
            return SerializeString(ApiResponse.CreateError(ResourceStrings4.GetString(-194570473) + ResourceStrings4.GetString(-194570387)));
        }

        ApiResponse results;
        try
        {
            results = projector.Process(message);
        }
        catch (AggregateException agEx)
        {
            trace.Warning(agEx, ResourceStrings4.GetString(-194570361));
            // Only the messages of ApplicationException inner exceptions are joined into the
            // reply; other inner exceptions are logged only. The third argument is set only when
            // at least one such message exists.
            var exceptions = agEx.InnerExceptions.OfType<ApplicationException>();
            results = ApiResponse.CreateError(
                ResourceStrings4.GetString(-194570293),
                string.Join(ResourceStrings4.GetString(-194570251), exceptions.Select(co => co.Message)),
                exceptions.Any() ? ResourceStrings4.GetString(-194570738) : null);
        }
        catch (ApplicationException appEx)
        {
            trace.Warning(appEx, null);
            results = ApiResponse.CreateError(appEx.Message);
        }
        catch (Exception ex)
        {
            trace.Warning(ex, ResourceStrings4.GetString(-194570728));
            // The reply carries the same fixed text that is logged, not the exception's message.
            results = ApiResponse.CreateError(ResourceStrings4.GetString(-194570728));
        }

        return SerializeString(results);
    }

    private void EnqueueMessage(string message)
    {
        this.messagesToSend.Enqueue(message);
        this.messagesAvailable.Set();
    }

    /// <summary>
    /// Each wake sends the queued messages one at a time, each written and flushed as its own pipe
    /// message. If the pipe disconnects, the remaining messages stay in the queue.
    /// </summary>
    private async Task ReplyClients()
    {
        while (await this.messagesAvailable.WaitOneAsync())
        {
            this.tokenSource.Token.ThrowIfCancellationRequested();
            while (this.pipeStream.IsConnected && this.messagesToSend.TryDequeue(out var message))
            {
                var messageToSend = Encoding.GetBytes(message);

                await this.pipeStream.WriteAsync(messageToSend, 0, messageToSend.Length);
                await this.pipeStream.FlushAsync();

                this.tokenSource.Token.ThrowIfCancellationRequested();
            }
        }
    }

    private static string SerializeString(object o)
    {
        return JsonConvert.SerializeObject(o, JsonSettings);
    }
}
