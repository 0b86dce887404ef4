namespace cytaRia {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Helper class for parsing Windows command-line arguments.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The throw{.} clause with a new exception (e.g. FormatException) shows the original exception.")]
    public static class CommandLineHelper {
        /// <summary>
        /// Characters whose presence in an arguments requires the argument to be enclosed in quotes.
        /// </summary>
        private static readonly char[] CHARACTERS_TO_ESCAPE = {
                                                                  ' ',
                                                                  '"'
                                                              };

        /// <summary>
        /// A single character used to separate arguments in the command line.
        /// </summary>
        private const char ARGUMENT_SEPARATOR = ' ';

        /// <summary>
        /// The character used to quote arguments in the command line.
        /// </summary>
        private const char QUOTE_CHARACTER = '"';

        /// <summary>
        /// Splits Windows command line into separate arguments.
        /// </summary>
        /// <param name="commandLine">
        /// The command line to split. See remarks for details on the expected format.
        /// </param>
        /// <param name="maxCount">
        /// Number of arguments to extract from the command line; pass zero or negative value
        /// to not set a limit.
        /// </param>
        /// <returns>
        /// An array of command line arguments. If <paramref name="commandLine"/> is null,
        /// the method returns null.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This method is analogously to <see cref="Environment.GetCommandLineArgs"/> method, but works
        /// on an arbitrary string, not just the whole command line of the executing application.
        /// For example, this method can be used to split the Path string stored in Windows registry
        /// into the executable path and optional extra arguments, or to extract shell command stored
        /// in the registry for the particular file extension.
        /// </para>
        /// <para>
        /// The method separates the command line into arguments using space character, with double-quote
        /// characters offering several special semantics. The rules in detail are following:
        /// <list type="bullet">
        ///   <item><description>the space character <b>always</b> separates arguments outside quotes, although the number of space characters doesn't matter: <i>a b c</i> produces exactly three arguments "a", "b" and "c"</description></item>
        ///   <item><description>an argument enclosed in double-quotes can contain any characters including the spaces; a double-quote inside such an argument is written as two consecutive double-quotes</description></item>
        ///   <item><description>quoting an argument is valid only once, i.e. even though an argument is quoted, there must either be no further characters or space characters following it; a double-quote inside an unquoted argument is an error</description></item>
        ///   <item><description>empty arguments are never produced</description></item>
        ///   <item><description>when the last allowed argument is reached, it contains the rest of the command line as it is</description></item>
        /// </list>
        /// </para>
        /// <para>
        /// Relation to <see cref="Join"/>:
        /// <list type="bullet">
        ///     <item><description><c>CommandLineHelper.Split(CommandLineHelper.Join(args))</c> should return the same sequence of non-empty strings as original <paramref name="args"/> sequence; there is no guarantee the other way around though, as multiple command-lines can produce the same result when using the <see cref="Split"/> method, e.g. differing in the number of spaces between arguments.</description></item>
        /// </list>
        /// </para>
        /// </remarks> 
        /// <example>
        /// This example demonstrates where this method is called to work on an arbitrary string.
        /// The registry value is fetched from registry using the given verb in the Shell key corresponding
        /// to the executable extension, then split into two parts: the (optionally quoted) executable path,
        /// and the following arguments.
        /// <code>
        ///  string     Location = ...; // the executable location obtained from the registry
        ///  string[]   Elements = CommandLineHelper.Split(commandLine: Location, maxCount: 2);
        /// 
        ///  string   Executable = Elements[0];
        ///  string    Arguments = Elements.Length > 1 ? Elements[1] : "";
        /// </code>
        /// </example>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "The case of the SHELL verb conventionally starts with lowercase.")]
        public static string[] Split(string commandLine, int maxCount = 0) {
            return new Splitter().Split(commandLine, maxCount);
        }

        /// <summary>
        /// Produce command line from individual arguments.
        /// </summary>
        /// <param name="arguments">The arguments of the command line to produce.</param>
        /// <returns>The single command-line string produced from the individual <paramref name="arguments"/>.</returns>
        /// <remarks>
        /// Quoting is observed, i.e. arguments with spaces are delimited with double-quotes.
        /// See the <see cref="Split"/> method for more details on the format. 
        /// </remarks>
        public static string Join(IEnumerable<string> arguments) {
            if (arguments == null)
                return null;

            return string.Join(" ", arguments.Select(EscapeArgument).ToArray());
        }

        private static string EscapeArgument(string arg) {
            if (arg == null)
                return null;

            // Only spaces and quotes force quoting; an empty string is returned unchanged, so
            // Split drops it.
            if (arg.IndexOfAny(CHARACTERS_TO_ESCAPE) < 0)
                return arg;

            // Embedded quotes are doubled, for example say "hi" becomes "say ""hi""", which Split
            // reads back as one argument.
            return '"' + arg.Replace("\"", "\"\"") + '"';
        }

        /// <summary>
        /// Class implementing the <see cref="CommandLineHelper.Split"/> algorithm.
        /// </summary>
        private class Splitter {
            /// <summary>
            /// Obtains a value indicating whether the next argument is a remanent argument (no further splitting).
            /// </summary>
            private bool IsRemainder {
                get {
                    // Limits of zero or less disable the remainder, and a limit of one is handled
                    // before this point; with a limit of 3, the third argument starts once two
                    // parts are done.
                    return this.maxCount > 1 && this.parts.Count + 1 == this.maxCount;
                }
            }

            private int maxCount;

            /// <summary>
            /// Current state of the algorithm.
            /// </summary>
            private SplitterState state;

            /// <summary>
            /// Splits Windows command line into separate arguments.
            /// </summary>
            /// <param name="commandLine">
            /// The command line to split. See remarks for details on the expected format.
            /// </param>
            /// <param name="maxCount">
            /// Number of arguments to extract from the command line; ignored if the value is not positive number.
            /// </param>
            /// <returns>
            /// An array of command line arguments. If <paramref name="commandLine"/> is null, the method returns null.
            /// </returns>
            public string[] Split(string commandLine, int maxCount) {
                if (commandLine == null)
                    return null;

                // A limit of one returns the whole line unchanged, even with leading spaces or
                // quotes.
                if (maxCount == 1)
                    return new[] {commandLine};

                this.maxCount = maxCount;

                // Split resets every field before it starts, so one Splitter instance can be
                // reused for several inputs.
                this.state = SplitterState.BetweenArguments;
                this.parts.Clear();
                this.part.Length = 0;

                foreach (var c in commandLine) {
                    switch (c) {
                        case ARGUMENT_SEPARATOR:
                            this.ProcessSpace();
                            continue;
                        case QUOTE_CHARACTER:
                            this.ProcessQuote();
                            continue;
                    }

                    this.ProcessRegular(c);
                }

                this.ProcessEnd();

                return this.parts.ToArray();
            }

            /// <summary>
            /// Processes a space character, handling the state transition.
            /// </summary>
            private void ProcessSpace() {
                switch (this.state) {
                    default:
                        break; // Do nothing.
                    case SplitterState.InsideUnquotedArgument:
                    // A space right after a closing quote ends the quoted argument.
                    case SplitterState.QuoteInsideQuotedArgument:
                        this.FinishArgument();
                        break;

                    case SplitterState.InsideQuotedArgument:
                    // The remainder keeps its spaces as they are, including trailing spaces.
                    case SplitterState.Remainder:
                        this.part.Append(ARGUMENT_SEPARATOR);
                        break;
                }
            }

            /// <summary>
            /// Processes a quote character, handling the state transition.
            /// </summary>
            private void ProcessQuote() {
                switch (this.state) {
                    default:
                        break; // Do nothing
                    case SplitterState.BetweenArguments:
                        // An opening quote on the last allowed argument is kept literally, since
                        // the remainder is not parsed for quotes.
                        if (this.IsRemainder) {
                            this.state = SplitterState.Remainder;
                            this.part.Append(QUOTE_CHARACTER);
                        }
                        else
                            this.state = SplitterState.InsideQuotedArgument;
                        break;

                    case SplitterState.InsideUnquotedArgument:
                        // An input such as ab"c is rejected rather than being joined into one
                        // argument.
                        throw new FormatException("Quote inside unquoted argument.");

                    case SplitterState.InsideQuotedArgument:
                        this.state = SplitterState.QuoteInsideQuotedArgument;
                        break;

                    // Two quotes in a row inside a quoted argument give one literal quote, and
                    // parsing stays inside the quotes.
                    case SplitterState.QuoteInsideQuotedArgument:
                        this.part.Append(QUOTE_CHARACTER);
                        this.state = SplitterState.InsideQuotedArgument;
                        break;

                    case SplitterState.Remainder:
                        this.part.Append(QUOTE_CHARACTER);
                        break;
                }
            }

            /// <summary>
            /// Processes a normal (non-space, non-quote) character, handling the state transition
            /// and error condition if the character is not allowed in the given state.
            /// </summary>
            /// <param name="c">The character to process.</param>
            /// <exception cref="FormatException">Thrown if the given character is not allowed in the current state, e.g. normal character immediately after a closing quote.</exception>
            [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Public contract")]
            private void ProcessRegular(char c) {
                switch (this.state) {
                    default:
                        break; // Do nothing.

                    case SplitterState.BetweenArguments:
                        this.part.Append(c);
                        this.state = this.IsRemainder ? SplitterState.Remainder : SplitterState.InsideUnquotedArgument;
                        break;

                    case SplitterState.InsideUnquotedArgument:
                    case SplitterState.InsideQuotedArgument:
                    case SplitterState.Remainder:
                        this.part.Append(c);
                        break;

                    case SplitterState.QuoteInsideQuotedArgument:
                        // An input such as "ab"c is rejected, because a quoted argument must be
                        // followed by a space or by the end of the input.
                        throw new FormatException("Regular character after quote.");
                }
            }

            /// <summary>
            /// Processes the end (EOF, i.e. end of command-line string) of input.
            /// </summary>
            /// <exception cref="FormatException">Thrown if EOF encountered inside a quoted argument, i.e it lacks an ending quote.</exception>
            private void ProcessEnd() {
                switch (this.state) {
                    default:
                        break; // Do nothing.

                    case SplitterState.InsideUnquotedArgument:
                    // A closing quote at the very end of the input completes the argument, as in
                    // "a b" at the end of the line.
                    case SplitterState.QuoteInsideQuotedArgument:
                    case SplitterState.Remainder:
                        this.FinishArgument();
                        break;

                    case SplitterState.InsideQuotedArgument:
                        // An input such as "abc with no closing quote is an error rather than
                        // being read as a partial argument.
                        throw new FormatException("Unterminated quoted argument.");
                    case SplitterState.BetweenArguments:
                        break;
                }
            }

            /// <summary>
            /// Finishes last argument if it was started, otherwise does nothing.
            /// </summary>
            private void FinishArgument() {
                // A quoted empty argument ("") leaves the part empty and is therefore dropped, so
                // empty arguments are never returned.
                if (this.part.Length > 0)
                    this.parts.Add(this.part.ToString());
                this.part.Length = 0;
                this.state = SplitterState.BetweenArguments;
            }

            /// <summary>
            /// The <see cref="StringBuilder"/> to contain the argument being built.
            /// </summary>
            private readonly StringBuilder part = new StringBuilder();

            /// <summary>
            /// The collection of parts (command-line arguments) that are already built.
            /// </summary>
            private readonly List<string> parts = new List<string>();

            /// <summary>
            /// The set of possible states of the splitter.
            /// </summary>
            private enum SplitterState {
                /// <summary>
                /// Splitter is between arguments.
                /// This is the initial state.
                /// </summary>
                BetweenArguments,

                /// <summary>
                /// Splitter is inside an unquoted argument.
                /// </summary>
                InsideUnquotedArgument,

                /// <summary>
                /// Splitter is inside a quoted argument.
                /// </summary>
                InsideQuotedArgument,

                /// <summary>
                /// Splitter is inside a quoted argument and last character was a quote.
                /// </summary>
                QuoteInsideQuotedArgument,

                /// <summary>
                /// Splitter has reached the last argument and should not discern individual arguments.
                /// </summary>
                Remainder
            }
        }
    }

}
