/*
 * Holds the text value of a message content part.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class MessageText
{
    [JsonPropertyName("value")] public string? Value { get; set; }
}
