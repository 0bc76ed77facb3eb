/*
 * Maps the answer's data array onto Results, each entry holding an image.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class ImageCreateResponse
{
    [JsonPropertyName("data")] public List<ImageDataResult> Results { get; set; } = new();
}
