/*
 * Reads a chat answer or one streamed chunk: the model, the choices and the usage, with empty
 * defaults when a field is missing.
 */
using System.Text.Json.Serialization;
using OpenAI.GPT3.ObjectModels.SharedModels;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class ChatCompletionCreateResponse
{
    [JsonPropertyName("model")] public string? Model { get; set; }
    [JsonPropertyName("choices")] public List<ChatChoiceResponse> Choices { get; set; } = new();
    [JsonPropertyName("usage")] public UsageResponse Usage { get; set; } = new();
}
