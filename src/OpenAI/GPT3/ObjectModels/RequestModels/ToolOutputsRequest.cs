/*
 * Request body listing tool outputs under "tool_outputs", starting empty.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ToolOutputsRequest
{
	[JsonPropertyName("tool_outputs")] public List<ToolOutput> ToolOutputs { get; set; } = new();
}
