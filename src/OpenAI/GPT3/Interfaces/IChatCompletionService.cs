using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Interfaces;

public interface IChatCompletionService
{
    /// <summary>
    /// A given apiKey is sent as the bearer token of this request alone; a given modelId replaces the request's model.
    /// </summary>
    Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest request, string? organization = null, string? apiKey = null, string? modelId = null, CancellationToken cancellationToken = default, bool logProbs = false);

    IAsyncEnumerable<ChatCompletionCreateResponse> CreateCompletionAsStream(ChatCompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null);
}
