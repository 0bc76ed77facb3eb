/*
 * Wraps the data array of a list answer, used for message and run lists.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class ListResponse<T>
{
    [JsonPropertyName("data")] public List<T> Data { get; set; } = new();
}
