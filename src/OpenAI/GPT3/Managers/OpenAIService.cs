/*
 * Implements every service interface on one object that builds an HttpRequestMessage for each
 * call, sends it through the shared client and reads the JSON answer. Request resolves the path
 * against a base address fixed at construction, serializes any body, and adds the optional bearer
 * and, for thread, message and run calls, the assistants beta header. Send throws on any failure
 * status, while AssistantsGetOrNull is the one path that turns a 404 into null. Chat and
 * completion calls overwrite the caller's request model when a modelId is passed.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using OpenAI.GPT3.Extensions;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Managers;

/// <summary>
/// Sends every request through the HttpClient it is handed, to that client's BaseAddress when it has one,
/// else to the provider's address. The client itself is left as it is. A given apiKey is sent as the bearer token of that request alone.
/// </summary>
public class OpenAIService : IOpenAIService, IChatCompletionService, ICompletionService, IEmbeddingService, IImageService, IAudioService, IThreadService
{
    /// <summary>
    /// Never changed here, because everything that varies per call goes on the request message, so
    /// one client can serve several services at once.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Read once in the constructor, so a later change to the client's BaseAddress is not picked
    /// up.
    /// </summary>
    private readonly Uri _baseAddress;

    /// <summary>
    /// settings is read only when the client has no BaseAddress; its BaseAddress must then be an
    /// absolute URI or the Uri constructor throws.
    /// </summary>
    public OpenAIService(OpenAiOptions settings, HttpClient httpClient)
    {
        _httpClient = httpClient;
        _baseAddress = httpClient.BaseAddress ?? new Uri(settings.BaseAddress);
    }

    /// <summary>
    /// Each facade property returns this same instance.
    /// </summary>
    public IChatCompletionService ChatCompletion => this;
    public ICompletionService Completions => this;
    public IEmbeddingService Embeddings => this;
    public IImageService Image => this;
    public IAudioService Audio => this;
    public IThreadService Threads => this;

    private HttpRequestMessage Request(HttpMethod method, string path, object? body = null, string? apiKey = null, bool assistants = false)
    {
        var request = new HttpRequestMessage(method, new Uri(_baseAddress, path));
        if (body != null)
        {
            // Serializing with the runtime type writes the members of the actual object, and the
            // shared options drop nulls.
            request.Content = JsonContent.Create(body, body.GetType(), options: HttpClientExtensions.JsonOptions);
        }

        // A null or empty key adds no header here, leaving any default Authorization header on the
        // client in force.
        if (!string.IsNullOrEmpty(apiKey))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        if (assistants)
        {
            // Only calls built with assistants set carry this header.
            request.Headers.Add("OpenAI-Beta", "assistants=v2");
        }

        return request;
    }

    /// <summary>
    /// nullIfNotFound stays false, so a 404 throws like any other failure status.
    /// </summary>
    private async Task<T> Send<T>(HttpRequestMessage request, CancellationToken cancellationToken) =>
        (await _httpClient.SendAndReadAsAsync<T>(request, cancellationToken))!;

    private Task<T> Assistants<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken, string? apiKey) =>
        Send<T>(Request(method, path, body, apiKey, true), cancellationToken);

    /// <summary>
    /// The one route to the 404-to-null path, used only by the thread get and the message get.
    /// </summary>
    private Task<T?> AssistantsGetOrNull<T>(string path, CancellationToken cancellationToken, string? apiKey) =>
        _httpClient.SendAndReadAsAsync<T>(Request(HttpMethod.Get, path, null, apiKey, true), cancellationToken, true);

    /// <summary>
    /// The caller's request object is changed in place: a non-null modelId replaces Model, and
    /// logProbs can only set LogProbs to true, never clear it.
    /// </summary>
    public Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest request, string? organization = null, string? apiKey = null, string? modelId = null, CancellationToken cancellationToken = default, bool logProbs = false)
    {
        request.Model = modelId ?? request.Model;
        if (logProbs)
        {
            request.LogProbs = true;
        }

        var message = Request(HttpMethod.Post, "chat/completions", request, apiKey);
        // The organization header goes on after the message is built, and only for a non-empty
        // value.
        if (!string.IsNullOrEmpty(organization))
        {
            message.Headers.Add("OpenAI-Organization", organization);
        }

        return Send<ChatCompletionCreateResponse>(message, cancellationToken);
    }

    public IAsyncEnumerable<ChatCompletionCreateResponse> CreateCompletionAsStream(ChatCompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null)
    {
        // The model is set and the message built as soon as this method is called, but the async
        // iterator sends nothing until enumeration starts; the request's Stream value is sent as
        // the caller left it.
        request.Model = modelId ?? request.Model;
        return _httpClient.SendAndReadAsStreamAsync<ChatCompletionCreateResponse>(Request(HttpMethod.Post, "chat/completions", request, apiKey), cancellationToken);
    }

    public Task<CompletionCreateResponse> CreateCompletion(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null)
    {
        request.Model = modelId ?? request.Model;
        return Send<CompletionCreateResponse>(Request(HttpMethod.Post, "completions", request, apiKey), cancellationToken);
    }

    public IAsyncEnumerable<CompletionCreateResponse> CreateCompletionAsStream(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default, string? apiKey = null)
    {
        request.Model = modelId ?? request.Model;
        return _httpClient.SendAndReadAsStreamAsync<CompletionCreateResponse>(Request(HttpMethod.Post, "completions", request, apiKey), cancellationToken);
    }

    /// <summary>
    /// The input is written from InputCalculated, so a list wins over a single string when both are
    /// set.
    /// </summary>
    public Task<EmbeddingCreateResponse> CreateEmbedding(EmbeddingCreateRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Send<EmbeddingCreateResponse>(Request(HttpMethod.Post, "embeddings", request, apiKey), cancellationToken);

    public Task<ImageCreateResponse> CreateImage(ImageCreateRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Send<ImageCreateResponse>(Request(HttpMethod.Post, "images/generations", request, apiKey), cancellationToken);

    public Task<AudioCreateTranscriptionResponse> CreateTranscription(AudioCreateTranscriptionRequest request, CancellationToken cancellationToken = default, string? apiKey = null)
    {
        // Multipart form data replaces JSON here: the bytes go in a part named file with the file
        // name audio, and each non-null field follows as a text part.
        var form = new MultipartFormDataContent { { new ByteArrayContent(request.File), "file", "audio" } };
        // Temperature uses the invariant culture, so 0.2 is written as 0.2 and not as 0,2 under a
        // culture that uses a decimal comma.
        var fields = new Dictionary<string, string?>
        {
            ["model"] = request.Model,
            ["prompt"] = request.Prompt,
            ["response_format"] = request.ResponseFormat,
            ["language"] = request.Language,
            ["temperature"] = request.Temperature?.ToString(CultureInfo.InvariantCulture),
        };
        // Null fields are skipped entirely, so an unset language sends no language part.
        foreach (var (name, value) in fields.Where(f => f.Value != null))
        {
            form.Add(new StringContent(value!), name);
        }

        // A null body keeps Request from JSON-encoding anything; the form is attached afterwards,
        // and no assistants header is added.
        var message = Request(HttpMethod.Post, "audio/transcriptions", null, apiKey);
        message.Content = form;
        return Send<AudioCreateTranscriptionResponse>(message, cancellationToken);
    }

    public Task<ThreadResponse> CreateThreadAsync(ThreadRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<ThreadResponse>(HttpMethod.Post, "threads", request, cancellationToken, apiKey);

    public Task<ThreadResponse?> GetThreadAsync(string threadId, CancellationToken cancellationToken = default, string? apiKey = null) =>
        AssistantsGetOrNull<ThreadResponse>($"threads/{threadId}", cancellationToken, apiKey);

    /// <summary>
    /// Modify uses POST on the same path that GetThreadAsync reads.
    /// </summary>
    public Task<ThreadResponse> ModifyThreadAsync(string threadId, ThreadRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<ThreadResponse>(HttpMethod.Post, $"threads/{threadId}", request, cancellationToken, apiKey);

    /// <summary>
    /// The answer is read as a plain object and discarded, so only a failure status has any effect,
    /// by throwing.
    /// </summary>
    public Task DeleteThreadAsync(string threadId, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<object>(HttpMethod.Delete, $"threads/{threadId}", null, cancellationToken, apiKey);

    public Task<MessageResponse> CreateThreadMessageAsync(string threadId, ChatMessage message, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<MessageResponse>(HttpMethod.Post, $"threads/{threadId}/messages", message, cancellationToken, apiKey);

    public Task<MessageResponse?> GetThreadMessageAsync(string threadId, string messageId, CancellationToken cancellationToken = default, string? apiKey = null) =>
        AssistantsGetOrNull<MessageResponse>($"threads/{threadId}/messages/{messageId}", cancellationToken, apiKey);

    public Task<MessageResponse> ModifyThreadMessageAsync(string threadId, string messageId, MessageModifyRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<MessageResponse>(HttpMethod.Post, $"threads/{threadId}/messages/{messageId}", request, cancellationToken, apiKey);

    /// <summary>
    /// The text from ToQueryString is appended directly after messages; a null request appends
    /// nothing.
    /// </summary>
    public Task<ListResponse<MessageResponse>> ListThreadMessagesAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<ListResponse<MessageResponse>>(HttpMethod.Get, $"threads/{threadId}/messages{request?.ToQueryString()}", null, cancellationToken, apiKey);

    public Task<RunResponse> CreateRunAsync(string threadId, RunRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs", request, cancellationToken, apiKey);

    /// <summary>
    /// Unlike the thread and message gets, this goes through Assistants, so a missing run throws
    /// instead of giving null.
    /// </summary>
    public Task<RunResponse> GetRunAsync(string threadId, string runId, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<RunResponse>(HttpMethod.Get, $"threads/{threadId}/runs/{runId}", null, cancellationToken, apiKey);

    public Task<RunResponse> ModifyRunAsync(string threadId, string runId, RunModifyRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}", request, cancellationToken, apiKey);

    public Task<ListResponse<RunResponse>> ListRunsAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<ListResponse<RunResponse>>(HttpMethod.Get, $"threads/{threadId}/runs{request?.ToQueryString()}", null, cancellationToken, apiKey);

    /// <summary>
    /// Cancel is a POST with no body to the run's cancel path.
    /// </summary>
    public Task<RunResponse> CancelRunAsync(string threadId, string runId, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}/cancel", null, cancellationToken, apiKey);

    /// <summary>
    /// Tool outputs go in the body of a POST to the run's submit_tool_outputs path.
    /// </summary>
    public Task<RunResponse> SubmitToolOutputsAsync(string threadId, string runId, ToolOutputsRequest request, CancellationToken cancellationToken = default, string? apiKey = null) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}/submit_tool_outputs", request, cancellationToken, apiKey);
}
