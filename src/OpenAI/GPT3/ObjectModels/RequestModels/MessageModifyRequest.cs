/*
 * Carries only the metadata map sent when modifying a thread message.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class MessageModifyRequest
{
    [JsonPropertyName("metadata")] public Dictionary<string, string>? Metadata { get; set; }
}
