using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed class CommandMessage : CommandRequest
{
	[JsonProperty(PropertyName = "command")]
	public string Command { get; set; }

	[JsonProperty(PropertyName = "arguments")]
	public JObject Arguments { get; set; }

	/// <summary>
	/// The command name, as the client sent it.
	/// </summary>
	public override string __nb712796893078924d836826d()
	{
		return Command;
	}
}
