/*
 * Holds one vector of doubles, empty when the answer omits it.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class EmbeddingResponse
{
    [JsonPropertyName("embedding")] public List<double> Embedding { get; set; } = new();
}
