/*
 * Pairs an event name with an arbitrary argument object, serialized by Json.NET under the keys
 * "event" and "arguments".
 */
using Newtonsoft.Json;

internal sealed class ScriptEvent {
    /// <summary>
    /// The setters are private, so from outside the class Create is the only way to set both
    /// fields.
    /// </summary>
    public static ScriptEvent Create(string eventname, object arg) {
        return new ScriptEvent {EventName = eventname, Arguments = arg};
    }

    [JsonProperty(PropertyName = "event")]
    public string EventName {
        get { return eventName; }
        private set { eventName = value; }
    }

    [JsonProperty(PropertyName = "arguments")]
    public object Arguments {
        get { return arguments; }
        private set { arguments = value; }
    }

    private string eventName;
    private object arguments;
}
