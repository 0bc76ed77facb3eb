/*
 * Manages server-kept conversation threads, their messages and their runs. Ids tie the calls
 * together: CreateThreadAsync yields the thread id that the message and run calls need, and
 * CreateRunAsync yields the run id that get, update, cancel and submit use. The tests expect every
 * one of these calls to send the header OpenAI-Beta: assistants=v2.
 */
namespace Selmerel.DataContracts.AI;

public interface ILLMThreadService
{
    Task<LLMThread> CreateThreadAsync(ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMThread> GetThreadAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMThread> UpdateThreadAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task DeleteThreadAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMMessage> CreateMessageAsync(string threadId, string content, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    /// <summary>
    /// For an unknown thread or message id the tests expect a plain Exception naming the id, while
    /// an unknown run id gives an HttpRequestException with status 404.
    /// </summary>
    Task<LLMMessage> GetMessageAsync(string threadId, string messageId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMMessage> UpdateMessageAsync(string threadId, string messageId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<List<LLMMessage>> ListMessagesAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMRun> CreateRunAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMRun> GetRunAsync(string threadId, string runId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMRun> UpdateRunAsync(string threadId, string runId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<List<LLMRun>> ListRunsAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    Task<LLMRun> CancelRunAsync(string threadId, string runId, ILLMConnection connection, CancellationToken token, AiSdkOptions options);

    /// <summary>
    /// Each output is matched to the tool call that asked for it by ToolCallId, and is posted as
    /// tool_call_id and output.
    /// </summary>
    Task<LLMRun> SubmitToolOutputsAsync(string threadId, string runId, List<LLMToolOutput> toolOutputs, ILLMConnection connection, CancellationToken token, AiSdkOptions options);
}
