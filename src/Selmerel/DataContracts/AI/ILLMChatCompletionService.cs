/*
 * Chat over a message list, answered whole, streamed token by token, or as a batch; the tests
 * expect batch results in input order and only the last streamed token marked complete.
 */
namespace Selmerel.DataContracts.AI;

public interface ILLMChatCompletionService
{
    Task<LLMCompletionResponse> GetChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    IAsyncEnumerable<StreamingToken> StreamChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<List<LLMCompletionResponse>> ProcessMessageBatchAsync(List<List<LLMMessage>> messageBatches, ILLMConnection connection, CancellationToken token, AiSdkOptions options);
}
