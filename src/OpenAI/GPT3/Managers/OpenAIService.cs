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
/// else to the provider's address. The client itself is left as it is.
/// </summary>
public class OpenAIService : IOpenAIService, IChatCompletionService, ICompletionService, IEmbeddingService, IImageService, IAudioService, IThreadService
{
    private readonly HttpClient _httpClient;
    private readonly Uri _baseAddress;

    public OpenAIService(OpenAiOptions settings, HttpClient httpClient)
    {
        _httpClient = httpClient;
        _baseAddress = httpClient.BaseAddress ?? new Uri(settings.BaseAddress);
    }

    public IChatCompletionService ChatCompletion => this;
    public ICompletionService Completions => this;
    public IEmbeddingService Embeddings => this;
    public IImageService Image => this;
    public IAudioService Audio => this;
    public IThreadService Threads => this;

    private HttpRequestMessage Request(HttpMethod method, string path, object? body = null, bool assistants = false)
    {
        var request = new HttpRequestMessage(method, new Uri(_baseAddress, path));
        if (body != null)
        {
            request.Content = JsonContent.Create(body, body.GetType(), options: HttpClientExtensions.JsonOptions);
        }

        if (assistants)
        {
            request.Headers.Add("OpenAI-Beta", "assistants=v2");
        }

        return request;
    }

    private async Task<T> Send<T>(HttpRequestMessage request, CancellationToken cancellationToken) =>
        (await _httpClient.SendAndReadAsAsync<T>(request, cancellationToken))!;

    private Task<T> Assistants<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken) =>
        Send<T>(Request(method, path, body, true), cancellationToken);

    private Task<T?> AssistantsGetOrNull<T>(string path, CancellationToken cancellationToken) =>
        _httpClient.SendAndReadAsAsync<T>(Request(HttpMethod.Get, path, null, true), cancellationToken, true);

    public Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest request, string? organization = null, string? apiKey = null, string? modelId = null, CancellationToken cancellationToken = default, bool logProbs = false)
    {
        request.Model = modelId ?? request.Model;
        if (logProbs)
        {
            request.LogProbs = true;
        }

        var message = Request(HttpMethod.Post, "chat/completions", request);
        if (!string.IsNullOrEmpty(organization))
        {
            message.Headers.Add("OpenAI-Organization", organization);
        }

        if (!string.IsNullOrEmpty(apiKey))
        {
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        return Send<ChatCompletionCreateResponse>(message, cancellationToken);
    }

    public IAsyncEnumerable<ChatCompletionCreateResponse> CreateCompletionAsStream(ChatCompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default)
    {
        request.Model = modelId ?? request.Model;
        return _httpClient.SendAndReadAsStreamAsync<ChatCompletionCreateResponse>(Request(HttpMethod.Post, "chat/completions", request), cancellationToken);
    }

    public Task<CompletionCreateResponse> CreateCompletion(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default)
    {
        request.Model = modelId ?? request.Model;
        return Send<CompletionCreateResponse>(Request(HttpMethod.Post, "completions", request), cancellationToken);
    }

    public IAsyncEnumerable<CompletionCreateResponse> CreateCompletionAsStream(CompletionCreateRequest request, string? modelId = null, CancellationToken cancellationToken = default)
    {
        request.Model = modelId ?? request.Model;
        return _httpClient.SendAndReadAsStreamAsync<CompletionCreateResponse>(Request(HttpMethod.Post, "completions", request), cancellationToken);
    }

    public Task<EmbeddingCreateResponse> CreateEmbedding(EmbeddingCreateRequest request, CancellationToken cancellationToken = default) =>
        Send<EmbeddingCreateResponse>(Request(HttpMethod.Post, "embeddings", request), cancellationToken);

    public Task<ImageCreateResponse> CreateImage(ImageCreateRequest request, CancellationToken cancellationToken = default) =>
        Send<ImageCreateResponse>(Request(HttpMethod.Post, "images/generations", request), cancellationToken);

    public Task<AudioCreateTranscriptionResponse> CreateTranscription(AudioCreateTranscriptionRequest request, CancellationToken cancellationToken = default)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(request.File), "file", "audio" } };
        var fields = new Dictionary<string, string?>
        {
            ["model"] = request.Model,
            ["prompt"] = request.Prompt,
            ["response_format"] = request.ResponseFormat,
            ["language"] = request.Language,
            ["temperature"] = request.Temperature?.ToString(CultureInfo.InvariantCulture),
        };
        foreach (var (name, value) in fields.Where(f => f.Value != null))
        {
            form.Add(new StringContent(value!), name);
        }

        var message = Request(HttpMethod.Post, "audio/transcriptions");
        message.Content = form;
        return Send<AudioCreateTranscriptionResponse>(message, cancellationToken);
    }

    public Task<ThreadResponse> CreateThreadAsync(ThreadRequest request, CancellationToken cancellationToken = default) =>
        Assistants<ThreadResponse>(HttpMethod.Post, "threads", request, cancellationToken);

    public Task<ThreadResponse?> GetThreadAsync(string threadId, CancellationToken cancellationToken = default) =>
        AssistantsGetOrNull<ThreadResponse>($"threads/{threadId}", cancellationToken);

    public Task<ThreadResponse> ModifyThreadAsync(string threadId, ThreadRequest request, CancellationToken cancellationToken = default) =>
        Assistants<ThreadResponse>(HttpMethod.Post, $"threads/{threadId}", request, cancellationToken);

    public Task DeleteThreadAsync(string threadId, CancellationToken cancellationToken = default) =>
        Assistants<object>(HttpMethod.Delete, $"threads/{threadId}", null, cancellationToken);

    public Task<MessageResponse> CreateThreadMessageAsync(string threadId, ChatMessage message, CancellationToken cancellationToken = default) =>
        Assistants<MessageResponse>(HttpMethod.Post, $"threads/{threadId}/messages", message, cancellationToken);

    public Task<MessageResponse?> GetThreadMessageAsync(string threadId, string messageId, CancellationToken cancellationToken = default) =>
        AssistantsGetOrNull<MessageResponse>($"threads/{threadId}/messages/{messageId}", cancellationToken);

    public Task<MessageResponse> ModifyThreadMessageAsync(string threadId, string messageId, MessageModifyRequest request, CancellationToken cancellationToken = default) =>
        Assistants<MessageResponse>(HttpMethod.Post, $"threads/{threadId}/messages/{messageId}", request, cancellationToken);

    public Task<ListResponse<MessageResponse>> ListThreadMessagesAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default) =>
        Assistants<ListResponse<MessageResponse>>(HttpMethod.Get, $"threads/{threadId}/messages{request?.ToQueryString()}", null, cancellationToken);

    public Task<RunResponse> CreateRunAsync(string threadId, RunRequest request, CancellationToken cancellationToken = default) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs", request, cancellationToken);

    public Task<RunResponse?> GetRunAsync(string threadId, string runId, CancellationToken cancellationToken = default) =>
        AssistantsGetOrNull<RunResponse>($"threads/{threadId}/runs/{runId}", cancellationToken);

    public Task<RunResponse> ModifyRunAsync(string threadId, string runId, RunModifyRequest request, CancellationToken cancellationToken = default) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}", request, cancellationToken);

    public Task<ListResponse<RunResponse>> ListRunsAsync(string threadId, PaginationRequest? request, CancellationToken cancellationToken = default) =>
        Assistants<ListResponse<RunResponse>>(HttpMethod.Get, $"threads/{threadId}/runs{request?.ToQueryString()}", null, cancellationToken);

    public Task<RunResponse> CancelRunAsync(string threadId, string runId, CancellationToken cancellationToken = default) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}/cancel", null, cancellationToken);

    public Task<RunResponse> SubmitToolOutputsAsync(string threadId, string runId, ToolOutputsRequest request, CancellationToken cancellationToken = default) =>
        Assistants<RunResponse>(HttpMethod.Post, $"threads/{threadId}/runs/{runId}/submit_tool_outputs", request, cancellationToken);
}
