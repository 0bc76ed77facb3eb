/*
 * Message is filled for whole answers and Delta for streamed chunks; whichever one the answer
 * omits stays null despite the declarations.
 */
using System.Text.Json.Serialization;
using OpenAI.GPT3.ObjectModels.RequestModels;

namespace OpenAI.GPT3.ObjectModels.SharedModels;

public class ChatChoiceResponse
{
    [JsonPropertyName("message")] public ChatMessage Message { get; set; } = null!;
    [JsonPropertyName("delta")] public ChatMessage Delta { get; set; } = null!;
    [JsonPropertyName("finish_reason")] public string? FinishReason { get; set; }
}
