/*
 * Holds the chat request body, each member written under its JSON name.
 */
using System.Text.Json.Serialization;
using Selmerel.DataContracts;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ChatCompletionCreateRequest
{
    [JsonPropertyName("messages")] public List<ChatMessage> Messages { get; set; } = new();
    [JsonPropertyName("model")] public string? Model { get; set; }
    [JsonPropertyName("temperature")] public float? Temperature { get; set; }
    [JsonPropertyName("response_format")] public ResponseFormat? ResponseFormat { get; set; }
    [JsonPropertyName("stream")] public bool? Stream { get; set; }
    [JsonPropertyName("logprobs")] public bool? LogProbs { get; set; }

    /// <summary>
    /// Copies only temperature and response format; messages and model are left for the caller to
    /// fill, and OpenAIService overwrites the model when it is given a modelId.
    /// </summary>
    public static ChatCompletionCreateRequest FromAiSdkOptions(AiSdkOptions options) => new()
    {
        Temperature = options.Temperature,
        ResponseFormat = ResponseFormat.FromAiResponseFormat(options.ResponseFormat!),
    };
}
