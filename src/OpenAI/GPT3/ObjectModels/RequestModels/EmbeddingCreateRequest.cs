/*
 * Sends one input field, taken from the list when it is set, else from the single string.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class EmbeddingCreateRequest
{
    [JsonIgnore] public string? Input { get; set; }
    [JsonIgnore] public List<string>? InputAsList { get; set; }
    [JsonPropertyName("input")] public object? InputCalculated => InputAsList ?? (object?)Input;
    [JsonPropertyName("model")] public string? Model { get; set; }
}
