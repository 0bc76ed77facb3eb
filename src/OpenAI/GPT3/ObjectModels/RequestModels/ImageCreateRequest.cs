/*
 * Defaults to b64_json, the field that ImageDataResult reads back as base64 text.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ImageCreateRequest
{
    [JsonPropertyName("prompt")] public string? Prompt { get; set; }
    [JsonPropertyName("response_format")] public string ResponseFormat { get; set; } = "b64_json";
}
