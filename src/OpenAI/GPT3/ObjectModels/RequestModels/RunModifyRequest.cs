/*
 * Request body carrying a string-to-string metadata map under "metadata".
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class RunModifyRequest
{
    [JsonPropertyName("metadata")] public Dictionary<string, string> Metadata { get; set; }
}
