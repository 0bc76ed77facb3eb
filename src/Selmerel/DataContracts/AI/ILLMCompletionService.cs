/*
 * Completion from a single prompt string, answered whole or streamed, using the same response and
 * token types as chat.
 */
namespace Selmerel.DataContracts.AI;

public interface ILLMCompletionService
{
    Task<LLMCompletionResponse> GetCompletionResponseAsync(string prompt, ILLMConnection connection, CancellationToken cancelationToken, AiSdkOptions options);

    IAsyncEnumerable<StreamingToken> StreamCompletionResponseAsync(string prompt, ILLMConnection connection, CancellationToken token, AiSdkOptions options);
}
