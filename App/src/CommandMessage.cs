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
	public override string GetCommandName()
	{
		return Command;
	}
}
