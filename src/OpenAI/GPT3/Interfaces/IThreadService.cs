/*
 * Declares the thread, message and run operations, each addressed by the ids in its parameters and
 * each taking an optional per-call apiKey. A thread must be created first, since every message and
 * run call needs its id.
 */
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Interfaces;

/// <summary>
/// The assistants endpoints. GetThreadAsync and GetThreadMessageAsync return null when the server answers 404.
/// </summary>
public interface IThreadService
{
    Task<ThreadResponse> CreateThreadAsync(ThreadRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
    /// <summary>
    /// Only this get and the message get are nullable; GetRunAsync has no null case, and
    /// OpenAIService throws for it on a 404.
    /// </summary>
    Task<ThreadResponse?> GetThreadAsync(string threadId, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<ThreadResponse> ModifyThreadAsync(string threadId, ThreadRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
    /// <summary>
    /// Gives no result value; a failure status still throws.
    /// </summary>
    Task DeleteThreadAsync(string threadId, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<MessageResponse> CreateThreadMessageAsync(string threadId, ChatMessage message, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<MessageResponse?> GetThreadMessageAsync(string threadId, string messageId, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<MessageResponse> ModifyThreadMessageAsync(string threadId, string messageId, MessageModifyRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
    /// <summary>
    /// A null request sends the list call with no paging query.
    /// </summary>
    Task<ListResponse<MessageResponse>> ListThreadMessagesAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<RunResponse> CreateRunAsync(string threadId, RunRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<RunResponse> GetRunAsync(string threadId, string runId, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<RunResponse> ModifyRunAsync(string threadId, string runId, RunModifyRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<ListResponse<RunResponse>> ListRunsAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default, string? apiKey = null);
    /// <summary>
    /// Cancelling and submitting tool outputs both return the RunResponse read from the answer.
    /// </summary>
    Task<RunResponse> CancelRunAsync(string threadId, string runId, CancellationToken cancellationToken = default, string? apiKey = null);
    Task<RunResponse> SubmitToolOutputsAsync(string threadId, string runId, ToolOutputsRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
}
