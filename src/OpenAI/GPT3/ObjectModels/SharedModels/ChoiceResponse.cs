/*
 * One completion choice, read from the JSON text and finish_reason fields.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.SharedModels;

public class ChoiceResponse
{
    [JsonPropertyName("text")] public string? Text { get; set; }
    [JsonPropertyName("finish_reason")] public string? FinishReason { get; set; }
}
