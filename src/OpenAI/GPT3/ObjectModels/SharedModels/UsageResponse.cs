/*
 * Token counts from a usage object; fields absent from the JSON stay zero.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.SharedModels;

public class UsageResponse
{
    [JsonPropertyName("prompt_tokens")] public int PromptTokens { get; set; }
    [JsonPropertyName("completion_tokens")] public int CompletionTokens { get; set; }
}
