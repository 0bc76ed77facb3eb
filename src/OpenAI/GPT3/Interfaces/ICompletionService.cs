/*
 * Declares plain prompt completion, returned whole or as a stream of chunks; a given modelId
 * replaces the request's model and a given apiKey applies to that call alone.
 */
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Interfaces;

public interface ICompletionService
{
    Task<CompletionCreateResponse> CreateCompletion(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null);

    IAsyncEnumerable<CompletionCreateResponse> CreateCompletionAsStream(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null);
}
