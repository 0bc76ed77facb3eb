/*
 * Optional paging fields for list calls; OpenAIService appends their ToQueryString result to the
 * messages and runs paths.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class PaginationRequest
{
    [JsonPropertyName("limit")] public int? Limit { get; set; }
    [JsonPropertyName("order")] public string? Order { get; set; }
    [JsonPropertyName("after")] public string? After { get; set; }
    [JsonPropertyName("before")] public string? Before { get; set; }
}
