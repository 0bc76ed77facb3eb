/*
 * Holds one image as base64 text, which is null when the field is absent.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class ImageDataResult
{
    [JsonPropertyName("b64_json")] public string B64 { get; set; } = null!;
}
