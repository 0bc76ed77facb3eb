/*
 * Holds one content part of a thread message, with optional text.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class MessageContent
{
    [JsonPropertyName("text")] public MessageText? Text { get; set; }
}
