using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

/// <summary>
/// Sent as multipart form data, one part a member, under the names below.
/// </summary>
public class AudioCreateTranscriptionRequest
{
    [JsonPropertyName("file")] public byte[] File { get; set; } = [];
    [JsonPropertyName("model")] public string? Model { get; set; }
    [JsonPropertyName("prompt")] public string? Prompt { get; set; }
    [JsonPropertyName("response_format")] public string? ResponseFormat { get; set; }
    [JsonPropertyName("language")] public string? Language { get; set; }
    [JsonPropertyName("temperature")] public float? Temperature { get; set; }
}
