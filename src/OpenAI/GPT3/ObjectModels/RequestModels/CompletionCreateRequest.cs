/*
 * Holds a prompt completion body.
 */
using System.Text.Json.Serialization;
using Selmerel.DataContracts;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class CompletionCreateRequest
{
    [JsonPropertyName("prompt")] public string? Prompt { get; set; }
    [JsonPropertyName("model")] public string? Model { get; set; }
    [JsonPropertyName("temperature")] public float? Temperature { get; set; }
    [JsonPropertyName("stream")] public bool? Stream { get; set; }

    /// <summary>
    /// A null options object gives a null temperature, which the shared JSON options leave out of
    /// the body.
    /// </summary>
    public static CompletionCreateRequest FromLLMOptions(AiSdkOptions? options) => new()
    {
        Temperature = options?.Temperature,
    };
}
