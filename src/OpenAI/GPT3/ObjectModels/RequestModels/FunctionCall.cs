/*
 * Holds a called function's name and its arguments as raw text.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class FunctionCall
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("arguments")] public string? Arguments { get; set; }
}
