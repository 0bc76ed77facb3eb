/*
 * Pairs a tool call id with the output text sent back for it.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ToolOutput
{
    [JsonPropertyName("tool_call_id")] public string? ToolCallId { get; set; }
    [JsonPropertyName("output")] public string? Output { get; set; }
}
