using System;
using System.Diagnostics;
using System.Threading;

namespace cytaRia
{
    /// <summary>
    /// Writes through System.Diagnostics.Trace, so output goes to whatever trace listeners are
    /// configured. Each entry is prefixed with the thread id and this writer's name.
    /// </summary>
    public class TraceWriter
    {
        private readonly string name;

        /// <summary>
        /// Name of this writer, mostly used to indicate the class where it is used.
        /// </summary>
        public string Name => name;

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceWriter"/> class.
        /// </summary>
        /// <param name="name">Name of this writer, should be the name of the class where it is used.</param>
        public TraceWriter(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceWriter"/> class.
        /// </summary>
        /// <param name="type">The type where this writer is used.</param>
        public TraceWriter(Type type) : this(type.FullName)
        {
        }

        /// <summary>
        /// Writes an Information message to the trace output.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Information(string message)
        {
            Trace.TraceInformation(FormatMessage(message, null));
        }

        /// <summary>
        /// Writes an Information message to the trace output using format.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Information(string format, params object[] args)
        {
            Trace.TraceInformation(FormatMessage(format, args));
        }

        /// <summary>
        /// Writes an Information message to the trace output, optionally including an exception description.
        /// </summary>
        /// <param name="exception">Exception to be traced.</param>
        /// <param name="message">The message.</param>
        public void Information(Exception exception, string message = null)
        {
            Trace.TraceInformation(FormatMessage(exception, message, null));
        }

        /// <summary>
        /// Writes an Information message to the trace output, including an exception description. The message is formated.
        /// </summary>
        /// <param name="exception">Exception to be traced.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Information(Exception exception, string format, params object[] args)
        {
            Trace.TraceInformation(FormatMessage(exception, format, args));
        }

        /// <summary>
        /// Writes a Warning message to the trace output.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Warning(string message)
        {
            Trace.TraceWarning(FormatMessage(message, null));
        }

        /// <summary>
        /// Writes a Warning message to the trace output using format.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Warning(string format, params object[] args)
        {
            Trace.TraceWarning(FormatMessage(format, args));
        }

        /// <summary>
        /// Writes a Warning message to the trace output, optionally including an exception description.
        /// </summary>
        /// <param name="exception">Exception to be traced. If not null the message is appended with description of the exception details.</param>
        /// <param name="message">The message.</param>
        public void Warning(Exception exception, string message = null)
        {
            Trace.TraceWarning(FormatMessage(exception, message, null));
        }

        /// <summary>
        /// Writes a Warning message to the trace output, including an exception description. The message is formated.
        /// </summary>
        /// <param name="exception">Exception to be traced. If not null the message is appended with description of the exception details.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Warning(Exception exception, string format, params object[] args)
        {
            Trace.TraceWarning(FormatMessage(exception, format, args));
        }

        /// <summary>
        /// Writes an Error message to the trace output.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Error(string message)
        {
            Trace.TraceError(FormatMessage(message, null));
        }

        /// <summary>
        /// Writes an Error message to the trace output using format.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Error(string format, params object[] args)
        {
            Trace.TraceError(FormatMessage(format, args));
        }

        /// <summary>
        /// Writes an Error message to the trace output, optionally including an exception description.
        /// </summary>
        /// <param name="exception">Exception to be traced. If not null the message is appended with description of the exception details.</param>
        /// <param name="message">The message.</param>
        public void Error(Exception exception, string message = null)
        {
            Trace.TraceError(FormatMessage(exception, message, null));
        }

        /// <summary>
        /// Writes an Error message to the trace output, including an exception description. The message is formated.
        /// </summary>
        /// <param name="exception">Exception to be traced. If not null the message is appended with description of the exception details.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">Message format arguments.</param>
        public void Error(Exception exception, string format, params object[] args)
        {
            Trace.TraceError(FormatMessage(exception, format, args));
        }

        /// <summary>
        /// A null args means the text is used as is, so braces in a plain message are not parsed.
        /// The single-string public overloads pass a null literal, which binds as a null array
        /// rather than an array holding one null.
        /// </summary>
        private string FormatMessage(string messageOrFormat, params object[] args)
        {
            // Add to message the current thread.
            string message = args == null ? messageOrFormat : string.Format(messageOrFormat, args);

            // The thread id is argument {2} but is printed first, e.g. "[Thread=5] cytaRia.Foo:
            // Saved". A null Name is printed as empty.
            return string.Format("[Thread={2}] {0}: {1}", Name, message, Thread.CurrentThread.ManagedThreadId);
        }

        private string FormatMessage(Exception ex, string messageOrFormat, params object[] args)
        {
            // A null exception falls back to plain formatting, so Error((Exception)null, "x")
            // writes the same as Error("x").
            if (ex == null)
                return FormatMessage(messageOrFormat, args);

            // Each line of the exception text after the first is indented by four spaces so it
            // nests under the message. Only '\n' is matched, so "\r\n" becomes "\r\n    " and the
            // '\r' stays.
            string exDescr = ex.ToString().Replace("\n", "\n    ");

            // A null message yields the exception text alone. Otherwise the message, formatted
            // only when args is not null, is followed by a newline and the indented exception
            // text.
            string msg = messageOrFormat == null
                ? exDescr
                : args == null
                    ? messageOrFormat + "\n    " + exDescr
                    : string.Format(messageOrFormat, args) + "\n    " + exDescr;

            // The combined text is passed with null args so it is not formatted a second time.
            // Braces that come from the exception text or from already substituted arguments are
            // kept literally instead of raising a FormatException.
            return FormatMessage(msg, null);
        }
    }
}
