/*
 * Request body listing chat messages under "messages", starting empty.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ThreadRequest
{
	[JsonPropertyName("messages")] public List<ChatMessage> Messages { get; set; } = new();
}
