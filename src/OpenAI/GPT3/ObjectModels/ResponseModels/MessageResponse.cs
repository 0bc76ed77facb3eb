/*
 * Reads a thread message: id and role default to empty strings, content is a list of parts, and
 * created_at stays the raw number sent.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class MessageResponse
{
    [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
    [JsonPropertyName("role")] public string Role { get; set; } = string.Empty;
    [JsonPropertyName("content")] public List<MessageContent> Content { get; set; } = new();
    [JsonPropertyName("created_at")] public long CreatedAt { get; set; }
    [JsonPropertyName("metadata")] public Dictionary<string, string>? Metadata { get; set; }
}
