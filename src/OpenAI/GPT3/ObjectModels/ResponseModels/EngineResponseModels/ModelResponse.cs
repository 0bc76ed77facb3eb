using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels.EngineResponseModels;

public record ModelResponse
{
    [JsonPropertyName("id")] public string? Id { get; set; }
    [JsonPropertyName("owned_by")] public string? OwnedBy { get; set; }
}
