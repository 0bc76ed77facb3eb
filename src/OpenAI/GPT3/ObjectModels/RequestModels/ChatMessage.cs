/*
 * Holds a role and optional text, plus tool calls that stay null and are omitted unless set.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ChatMessage(string role, string? content)
{
    [JsonPropertyName("role")] public string Role { get; set; } = role;
    [JsonPropertyName("content")] public string? Content { get; set; } = content;
    [JsonPropertyName("tool_calls")] public List<ToolCall>? ToolCalls { get; set; }
}
