/*
 * Builds the response envelope that Newtonsoft.Json writes with the keys "success", "error" and
 * "result". The static constructor creates two shared instances once: OkResponse, a success with a
 * null result, and FailedResponse, a failure with no message. CreateSuccess and CreateError build
 * new instances. CreateError runs its format through EscapeQuotedBraces before calling
 * string.Format.
 */
using Newtonsoft.Json;

    internal sealed class ApiResponse
    {
        public static readonly ApiResponse OkResponse;
        public static readonly ApiResponse FailedResponse;

        static ApiResponse()
        {
            OkResponse = CreateSuccess(null);
            FailedResponse = new ApiResponse { Succeeded = false };
        }

        public static ApiResponse CreateSuccess(object result)
        {
            return new ApiResponse { Succeeded = true, Result = result };
        }

        /// <summary>
        /// Inserts an extra character after each brace found inside double quotes, so string.Format
        /// does not read quoted JSON braces as placeholders.
        /// </summary>
        private static string EscapeQuotedBraces(string format)
        {
            if (format == null)
                return null;

            string result = format;
            bool inQuotes = false;
            // Quote state is only the parity of the '"' characters seen so far, so a
            // backslash-escaped quote also flips it.
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == '"')
                    inQuotes = !inQuotes;

                if (inQuotes)
                {
                    if (result[i] == '{')
                        result = result.Insert(++i, ResourceStrings4.GetString(-194571964));
                    else if (result[i] == '}')
                        result = result.Insert(++i, ResourceStrings4.GetString(-194571940));
                }
            }
            return result;
        }

        public static ApiResponse CreateError(string format, params object[] args)
        {
            string escaped = EscapeQuotedBraces(format);
            return new ApiResponse
            {
                Succeeded = false,
                ErrorMessage = escaped == null ? null : string.Format(escaped, args)
            };
        }

        [JsonProperty(PropertyName = "success")]
        public bool Succeeded { get; private set; }

        [JsonProperty(PropertyName = "error")]
        public string ErrorMessage { get; private set; }

        [JsonProperty(PropertyName = "result")]
        public object Result { get; private set; }
    }
