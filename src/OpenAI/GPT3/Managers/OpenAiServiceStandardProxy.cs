/*
 * Adapts the provider-neutral chat, completion, multi-mode and thread interfaces onto a single
 * IOpenAIService client. Each public method builds a library request from its arguments and
 * AiSdkOptions, passes the connection's auth token on that one call, and maps the reply back to
 * neutral types such as LLMCompletionResponse, StreamingToken, LLMThread, LLMMessage and LLMRun.
 * The only shared state is the service created in the constructor. The field is readonly, so calls
 * need no particular order among themselves. Thread, message and run replies all go through three
 * private mappers that turn Unix-second timestamps into UTC DateTime values.
 */
using Selmerel.Core.AI.Tools;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;
using OpenAI.GPT3.ObjectModels.SharedModels;
using System.Runtime.CompilerServices;

namespace OpenAI.GPT3.Managers;

public class OpenAiServiceStandardProxy : ILLMChatCompletionService, ILLMCompletionService, ILLMMultiModeService, ILLMThreadService
{
    /// <summary>
    /// Built once per proxy and reused by every call. Credentials are not stored here; each request
    /// carries the caller's connection token instead, so one instance can serve several
    /// connections.
    /// </summary>
    private readonly IOpenAIService _openAiService;

    public async Task<LLMCompletionResponse> GetChatCompletionAsync(
        List<LLMMessage> messages,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var request = ChatCompletionCreateRequest.FromAiSdkOptions(options);
        request.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();
        // The token and model go with this request only. Null and false are passed through as they
        // stand to the library's positional parameters.
        var response = await _openAiService.ChatCompletion.CreateCompletion(request, null, connection.AuthToken.Value, options.Model, token, false);

        // If the reply has no choices, both this and Result become null rather than throwing.
        // FunctionCalls is then null too, not an empty array.
        var toolCalls = response.Choices.FirstOrDefault()?.Message.ToolCalls;

        var result = new LLMCompletionResponse
        {
            Result = response.Choices.FirstOrDefault()?.Message.Content,
            OutputTokens = response.Usage.CompletionTokens,
            InputTokens = response.Usage.PromptTokens,
            LogProbs = null,
            PerplexityScore = null,
            FunctionCalls = toolCalls?.Select(t => t.ToFunctionDefinition()).ToArray()
        };

        // Model and Provider are set before CalculateAndSetCost, so the cost step runs on a result
        // that already has its token counts, model and provider filled in.
        result.Model = options.Model;
        result.Provider = "OpenAi";
        result.CalculateAndSetCost();

        return result;
    }

    /// <summary>
    /// The [EnumeratorCancellation] attribute lets a token given later through WithCancellation
    /// reach the library stream, as well as one passed directly.
    /// </summary>
    public async IAsyncEnumerable<StreamingToken> StreamChatCompletionAsync(
            List<LLMMessage> messages,
            ILLMConnection connection,
            [EnumeratorCancellation] CancellationToken token,
            AiSdkOptions options)
    {
        var request = ChatCompletionCreateRequest.FromAiSdkOptions(options);
        request.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();
        // Setting Stream makes the service return incremental chunks instead of one finished
        // reply. Each chunk's delta then becomes one StreamingToken.
        request.Stream = true;

        var stream = _openAiService.ChatCompletion.CreateCompletionAsStream(request, options.Model, token, connection.AuthToken.Value);
        // With await using, the library enumerator is disposed even when the consumer stops
        // iterating early or cancellation throws.
        await using var enumerator = stream.GetAsyncEnumerator();

        while (await enumerator.MoveNextAsync().ConfigureAwait(false))
        {
            ChatChoiceResponse? responseChoice = enumerator.Current.Choices.FirstOrDefault();

            // Chunks with no choices are skipped and produce no token. IsComplete turns true on
            // the first chunk whose FinishReason is not blank. The loop still keeps reading until
            // the library stream itself ends.
            if (responseChoice is not null)
            { yield return new StreamingToken
            {
                Content = responseChoice.Delta.Content,
                IsComplete = !string.IsNullOrWhiteSpace(responseChoice.FinishReason)
            }; }
        }
    }

    /// <summary>
    /// Sends the conversations one at a time, in order, and awaits each before the next. Result i
    /// therefore matches batch i. An empty outer list returns an empty list without any request. An
    /// exception in one conversation stops the loop and propagates, and the results gathered so far
    /// are not returned.
    /// </summary>
    public async Task<List<LLMCompletionResponse>> ProcessMessageBatchAsync(List<List<LLMMessage>> messageBatches, ILLMConnection connection, CancellationToken token, AiSdkOptions options)
    {
        var results = new List<LLMCompletionResponse>();
        foreach (var messages in messageBatches)
        {
            var response = await GetChatCompletionAsync(messages, connection, token, options);
            results.Add(response);
        }
        return results;
    }

    public OpenAiServiceStandardProxy(HttpClient httpClient)
    {
        // Default OpenAiOptions are used, so authentication depends on the per-call token
        // arguments rather than on anything configured here.
        _openAiService = new OpenAIService(new OpenAiOptions(), httpClient);
    }

    public async Task<LLMCompletionResponse> GetCompletionResponseAsync(
        string prompt,
        ILLMConnection connection,
        CancellationToken cancelationToken,
        AiSdkOptions options)
    {
        // Uses the plain text-completion endpoint rather than chat. The prompt is a single string,
        // not a message list.
        var request = CompletionCreateRequest.FromLLMOptions(options);
        request.Prompt = prompt;
        var response = await _openAiService.Completions.CreateCompletion(request, options.Model, cancelationToken, connection.AuthToken.Value);

        // Unlike the chat path, FunctionCalls is always null here because this endpoint returns
        // only text.
        var result = new LLMCompletionResponse
        {
            Result = response.Choices.FirstOrDefault()?.Text,
            OutputTokens = response.Usage.CompletionTokens,
            InputTokens = response.Usage.PromptTokens,
            LogProbs = null,
            PerplexityScore = null,
            FunctionCalls = null,
            Model = options.Model,
            Provider = "OpenAi"
        };

        result.CalculateAndSetCost();

        return result;
    }

    public async IAsyncEnumerable<StreamingToken> StreamCompletionResponseAsync(
        string prompt,
        ILLMConnection connection,
        [EnumeratorCancellation] CancellationToken token,
        AiSdkOptions options)
    {
        var request = CompletionCreateRequest.FromLLMOptions(options);
        request.Prompt = prompt;
        // Same streaming pattern as the chat version, but each token's content comes from the
        // choice's Text instead of a delta.
        request.Stream = true;

        var stream = _openAiService.Completions.CreateCompletionAsStream(request, options.Model, token, connection.AuthToken.Value);
        await using var enumerator = stream.GetAsyncEnumerator();

        while (await enumerator.MoveNextAsync().ConfigureAwait(false))
        {
            var responseChoice = enumerator.Current.Choices.FirstOrDefault();

            if (responseChoice is not null)
            {
                yield return new StreamingToken
                {
                    Content = responseChoice.Text,
                    IsComplete = !string.IsNullOrWhiteSpace(responseChoice.FinishReason)
                };
            }
        }
    }

    public async Task<double[]> CreateEmbeddingAsync(string input, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options)
    {
        // Only one of Input and InputAsList is filled, so the request carries a single string. The
        // array overload below fills the other field.
        var request = new EmbeddingCreateRequest
        {
            InputAsList = null,
            Input = input,
            Model = options.Model
        };

        var result = await _openAiService.Embeddings.CreateEmbedding(request, cancellationToken, connection.AuthToken.Value);
        // SelectMany flattens every returned vector into one array. One input yields one vector,
        // so the result is that vector as it stands.
        return result.Data.SelectMany(e => e.Embedding).ToArray();
    }

    public async Task<double[]> CreateEmbeddingAsync(string[] input, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options)
    {
        var request = new EmbeddingCreateRequest
        {
            InputAsList = input.ToList(),
            Input = null,
            Model = options.Model
        };

        var result = await _openAiService.Embeddings.CreateEmbedding(request, cancellationToken, connection.AuthToken.Value);
        // All vectors are joined end to end in the order of Data. For example, two inputs with
        // 3-dimensional embeddings give 6 doubles, and the caller must split them by the dimension
        // to recover each vector.
        return result.Data.SelectMany(d => d.Embedding).ToArray();
    }

    public async Task<List<byte[]>> GenerateImageAsync(string prompt, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options)
    {
        var request = new ImageCreateRequest
        {
            Prompt = prompt,
        };

        var result = await _openAiService.Image.CreateImage(request, cancellationToken, connection.AuthToken.Value);
        // Each image's B64 string is decoded into raw bytes, in result order.
        // Convert.FromBase64String throws if a string is null or not valid base64.
        return result.Results.Select(r => Convert.FromBase64String(r.B64)).ToList();
    }

    public async Task<string> TranscribeAudioAsync(byte[] audioData, string prompt, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options)
    {
        // The response format and language are fixed here. Only the prompt, audio bytes, model and
        // temperature come from the caller.
        var request = new AudioCreateTranscriptionRequest
        {
            Prompt = prompt,
            ResponseFormat = "json",
            Language = "En",
            File = audioData,
            Model = options.Model,
            Temperature = options.Temperature,
        };

        var result = await _openAiService.Audio.CreateTranscription(request, cancellationToken, connection.AuthToken.Value);
        return result.Text;
    }

    /// <summary>
    /// Builds the thread from the reply alone. The threadId argument does not affect the result.
    /// </summary>
    private LLMThread MapToLLMThread(string threadId, ThreadResponse result)
    {
        return new LLMThread
        {
            Id = result.Id,
            CreatedAt = DateTimeOffset.FromUnixTimeSeconds(result.CreatedAt).UtcDateTime,
            Metadata = result.Metadata,
        };
    }

    private LLMMessage MapToLLMMessage(string threadId, MessageResponse result)
    {
        return new LLMMessage
        {
            Id = result.Id,
            ThreadId = threadId,
            Role = result.Role,
            Content = result.Content.FirstOrDefault()?.Text?.Value ?? string.Empty,
            CreatedAt = DateTimeOffset.FromUnixTimeSeconds(result.CreatedAt).UtcDateTime,
            Metadata = result.Metadata,
        };
    }

    /// <summary>
    /// ThreadId is taken from the argument, not from the reply, so list results all carry the
    /// thread that was queried.
    /// </summary>
    private LLMRun MapToLLMRun(string threadId, RunResponse result)
    {
        return new LLMRun
        {
            Id = result.Id,
            ThreadId = threadId,
            AssistantId = result.AssistantId,
            Status = result.Status,
            CreatedAt = DateTimeOffset.FromUnixTimeSeconds(result.CreatedAt).UtcDateTime,
            Metadata = result.Metadata,
        };
    }

    public async Task<LLMThread> CreateThreadAsync(
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var request = new ThreadRequest
        {
            Messages = new List<ChatMessage>()
        };

        var response = await _openAiService.Threads.CreateThreadAsync(request, token, connection.AuthToken.Value);
        return MapToLLMThread(response.Id, response);
    }

    public async Task<LLMThread> GetThreadAsync(
        string threadId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var result = await _openAiService.Threads.GetThreadAsync(threadId, token, connection.AuthToken.Value);
        // A null reply becomes a plain Exception naming the ID, so callers cannot catch a more
        // specific type for a missing thread.
        if (result == null)
        {
            throw new Exception($"Thread with ID {threadId} not found.");
        }

        return MapToLLMThread(threadId, result);
    }

    public async Task<LLMThread> UpdateThreadAsync(
        string threadId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // The modify request is sent with default values. No caller-supplied data reaches the
        // service through this method.
        var request = new ThreadRequest();
        var response = await _openAiService.Threads.ModifyThreadAsync(threadId, request, token, connection.AuthToken.Value);
        return MapToLLMThread(threadId, response);
    }

    public async Task DeleteThreadAsync(
        string threadId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        await _openAiService.Threads.DeleteThreadAsync(threadId, token, connection.AuthToken.Value);
    }

    public async Task<LLMMessage> CreateMessageAsync(
        string threadId,
        string content,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // The role is always "user". This method cannot add assistant or system messages to a
        // thread.
        var message = new ChatMessage("user", content);
        var result = await _openAiService.Threads.CreateThreadMessageAsync(threadId, message, token, connection.AuthToken.Value);
        return MapToLLMMessage(threadId, result);
    }

    public async Task<LLMMessage> GetMessageAsync(
        string threadId,
        string messageId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var result = await _openAiService.Threads.GetThreadMessageAsync(threadId, messageId, token, connection.AuthToken.Value);
        // Same not-found handling as GetThreadAsync, with both IDs in the message text.
        if (result == null)
        {
            throw new Exception($"Message with ID {messageId} not found in thread {threadId}.");
        }

        return MapToLLMMessage(threadId, result);
    }

    public async Task<LLMMessage> UpdateMessageAsync(
        string threadId,
        string messageId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var request = new MessageModifyRequest();
        var response = await _openAiService.Threads.ModifyThreadMessageAsync(threadId, messageId, request, token, connection.AuthToken.Value);
        return MapToLLMMessage(threadId, response);
    }

    public async Task<List<LLMMessage>> ListMessagesAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options)
    {
        // Null goes to the library's second parameter. Only the items in response.Data are mapped,
        // in the order received.
        var response = await _openAiService.Threads.ListThreadMessagesAsync(threadId, null, token, connection.AuthToken.Value);
        return response.Data.Select(message => MapToLLMMessage(threadId, message)).ToList();
    }

    public async Task<LLMRun> CreateRunAsync(
        string threadId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // A default RunRequest is sent. No assistant or options from AiSdkOptions are copied into
        // it.
        var request = new RunRequest();
        var result = await _openAiService.Threads.CreateRunAsync(threadId, request, token, connection.AuthToken.Value);
        return MapToLLMRun(threadId, result);
    }

    public async Task<LLMRun> GetRunAsync(
        string threadId,
        string runId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // Unlike the thread and message getters, there is no null check here before mapping.
        var result = await _openAiService.Threads.GetRunAsync(threadId, runId, token, connection.AuthToken.Value);
        return MapToLLMRun(threadId, result);
    }

    public async Task<LLMRun> UpdateRunAsync(
        string threadId,
        string runId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        var request = new RunModifyRequest();
        var result = await _openAiService.Threads.ModifyRunAsync(threadId, runId, request, token, connection.AuthToken.Value);
        return MapToLLMRun(threadId, result);
    }

    public async Task<List<LLMRun>> ListRunsAsync(string threadId, ILLMConnection connection, CancellationToken token, AiSdkOptions options)
    {
        // Each run is mapped with the queried threadId, keeping the order the service returned.
        var response = await _openAiService.Threads.ListRunsAsync(threadId, null, token, connection.AuthToken.Value);
        return response.Data.Select(run => MapToLLMRun(threadId, run)).ToList();
    }

    public async Task<LLMRun> CancelRunAsync(
        string threadId,
        string runId,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // Returns the run as the service reports it after the cancel request. That status may not
        // yet show the run as finished.
        var result = await _openAiService.Threads.CancelRunAsync(threadId, runId, token, connection.AuthToken.Value);
        return MapToLLMRun(threadId, result);
    }

    public async Task<LLMRun> SubmitToolOutputsAsync(
        string threadId,
        string runId,
        List<LLMToolOutput> toolOutputs,
        ILLMConnection connection,
        CancellationToken token,
        AiSdkOptions options)
    {
        // Each output keeps its ToolCallId, so the service can match it to the call that asked for
        // it. The order of toolOutputs is kept as given.
        var request = new ToolOutputsRequest
        {
            ToolOutputs = toolOutputs.Select(output => new ToolOutput
            {
                ToolCallId = output.ToolCallId,
                Output = output.Output
            }).ToList()
        };
        var result = await _openAiService.Threads.SubmitToolOutputsAsync(threadId, runId, request, token, connection.AuthToken.Value);
        return MapToLLMRun(threadId, result);
    }
}
