/*
 * Reads the transcribed text, which stays empty when the answer has none.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.ResponseModels;

public class AudioCreateTranscriptionResponse
{
    [JsonPropertyName("text")] public string Text { get; set; } = string.Empty;
}
