/*
 * Reads the data list of embedding entries, which stays empty when the field is missing.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class EmbeddingCreateResponse
{
    [JsonPropertyName("data")] public List<EmbeddingResponse> Data { get; set; } = new();
}
