/*
 * Checks OpenAiServiceStandardProxy against canned provider answers without a network. Each test
 * builds the proxy over an HttpClient whose RecordingHandler returns the given answers in request
 * order and keeps every request. The test then checks the method, URL, headers and exact JSON or
 * form body that was sent, and how the answer was mapped into the Selmerel contract types. The
 * tests cover chat, prompt completion and their streams, batches, embeddings, images,
 * transcription, and thread, message and run management. Some constants and helpers are internal
 * so that ProviderProxyTests can reuse them.
 */
using System.Net;
using OpenAI.GPT3.Managers;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using Xunit;

namespace Selmerel.AI.Tests;

public class OpenAiProxyTests
{
    /// <summary>
    /// Given to the HttpClient as its BaseAddress and prefixed to every expected URL, so each
    /// request must land at this address followed by its endpoint path.
    /// </summary>
    private const string Base = "http://127.0.0.1:5080/v1/";
    /// <summary>
    /// Two server-sent events and then the [DONE] marker. The first delta carries the role and the
    /// second the finish reason, so the proxy should yield Hel and then lo, with only the last
    /// token marked complete.
    /// </summary>
    internal const string ChatStream = """
        data: {"model":"m","choices":[{"delta":{"role":"assistant","content":"Hel"}}]}

        data: {"model":"m","choices":[{"delta":{"content":"lo"},"finish_reason":"stop"}]}

        data: [DONE]
        """;
    /// <summary>
    /// Ends without a [DONE] line, so the prompt stream must also stop when the body runs out.
    /// </summary>
    internal const string PromptStream = """
        data: {"choices":[{"text":"a"}]}

        data: {"choices":[{"text":"b","finish_reason":"stop"}]}
        """;
    /// <summary>
    /// The usage values 2 and 1 are expected back as InputTokens and OutputTokens.
    /// </summary>
    internal const string Completion = """{"choices":[{"text":"done"}],"usage":{"prompt_tokens":2,"completion_tokens":1}}""";
    private const string Thread = """{"id":"thread_1","created_at":1765640000,"metadata":{"k":"v"}}""";
    /// <summary>
    /// Neither this message nor the run below has a thread_id, so the ThreadId checked later must
    /// come from the threadId argument. The text value Hi, nested in the content parts, becomes
    /// Content.
    /// </summary>
    private const string Message = """{"id":"msg_1","role":"user","content":[{"type":"text","text":{"value":"Hi"}}],"created_at":1765640000}""";
    private const string Run = """{"id":"run_1","assistant_id":"asst_1","status":"queued","created_at":1765640000}""";

    /// <summary>
    /// Must equal created_at 1765640000 read as Unix seconds in UTC; the thread, message and run
    /// fixtures all share that value, so changing one means changing this too.
    /// </summary>
    private static readonly DateTime Created = new(2025, 12, 13, 15, 33, 20, DateTimeKind.Utc);
    /// <summary>
    /// Every request is checked for Bearer sk-test, so this connection's token must be sk-test.
    /// </summary>
    private static readonly TestConnection Connection = new();
    /// <summary>
    /// gpt-4o is in the price table, so chat results get a Cost; the same name appears in the
    /// expected request bodies.
    /// </summary>
    private static readonly AiSdkOptions Options = new() { Model = "gpt-4o" };
    /// <summary>
    /// Set by Proxy. xUnit builds a new instance for each test, so a test reads the handler of the
    /// proxy it made.
    /// </summary>
    private RecordingHandler _handler = null!;

    /// <summary>
    /// In the $$$ raw string the holes are {{{...}}}. The content is inserted unescaped, so it must
    /// hold no quotes or backslashes. toolCalls goes straight after the content value, so it must
    /// begin with a comma.
    /// </summary>
    internal static string ChatAnswer(string content, string toolCalls = "") =>
        $$$"""{"choices":[{"message":{"role":"assistant","content":"{{{content}}}"{{{toolCalls}}}}}],"usage":{"prompt_tokens":1000,"completion_tokens":2000}}""";

    internal static List<LLMMessage> User(string content) => [new LLMMessage { Role = "user", Content = content }];

    /// <summary>
    /// Answers are used one per request in order; a call that sends more requests than there are
    /// answers makes the handler fail on the index.
    /// </summary>
    private OpenAiServiceStandardProxy Proxy(params string[] answers)
    {
        _handler = new RecordingHandler(answers);
        return new OpenAiServiceStandardProxy(new HttpClient(_handler) { BaseAddress = new Uri(Base) });
    }

    /// <summary>
    /// Checks all recorded requests, including those answered with 404, so error paths must also
    /// send the header.
    /// </summary>
    internal static void AssertEachRequestSentTheToken(RecordingHandler handler) =>
        Assert.All(handler.Requests, r => Assert.Equal("Bearer sk-test", r.Request.Headers.Authorization?.ToString()));

    [Fact]
    public async Task Chat_SendsTokenModelAndMessages_AndMapsTextTokensCostAndToolCalls()
    {
        // The tool call follows the OpenAI tool_calls shape, with the function arguments as a JSON
        // string, here {}.
        var answer = ChatAnswer("Hi", ""","tool_calls":[{"id":"c1","type":"function","function":{"name":"lookup","arguments":"{}"}}]""");
        var result = await Proxy(answer).GetChatCompletionAsync(User("Hello"), Connection, default, Options);

        var (request, body) = _handler.Requests.Single();
        Assert.Equal("POST " + Base + "chat/completions", _handler.Path(0));
        Assert.Equal("Bearer sk-test", request.Headers.Authorization?.ToString());
        // An exact match: messages comes before model, and the null Temperature and ResponseFormat
        // must not appear.
        Assert.Equal("""{"messages":[{"role":"user","content":"Hello"}],"model":"gpt-4o"}""", body);
        // 0.0225 is 1000 × 2.50 plus 2000 × 10.00 dollars per million tokens for gpt-4o, which is
        // 22500 / 1,000,000.
        Assert.Equal(("Hi", 1000, 2000, "OpenAi", "gpt-4o", 0.0225m), (result.Result, result.InputTokens, result.OutputTokens, result.Provider, result.Model, result.Cost));
        var call = Assert.Single(result.FunctionCalls!);
        Assert.Equal(("lookup", "{}"), (call.Name, call.Arguments));
    }

    [Fact]
    public async Task ChatStream_YieldsTokensInOrder_LastComplete()
    {
        var tokens = await Proxy(ChatStream).StreamChatCompletionAsync(User("Hello"), Connection, default, Options).ToListAsync();

        // The streaming request must ask for stream true in its body.
        Assert.Contains("\"stream\":true", _handler.Requests.Single().Body);
        Assert.Equal(["Hel", "lo"], tokens.Select(t => t.Content));
        Assert.Equal([false, true], tokens.Select(t => t.IsComplete));
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Batch_KeepsInputOrder()
    {
        // Two answers in request order. The second request must be the one for input 2, so the
        // batch is expected to go out in input order and its results to come back in that same
        // order.
        var results = await Proxy(ChatAnswer("one"), ChatAnswer("two")).ProcessMessageBatchAsync([User("1"), User("2")], Connection, default, Options);

        Assert.Equal(["one", "two"], results.Select(r => r.Result));
        Assert.Contains("\"content\":\"2\"", _handler.Requests[1].Body);
    }

    [Fact]
    public async Task PromptCompletion_AndItsStream()
    {
        // Completion answers the first call and PromptStream the second, so the two calls must run
        // in this order.
        var proxy = Proxy(Completion, PromptStream);

        var result = await proxy.GetCompletionResponseAsync("Say", Connection, default, Options);
        var tokens = await proxy.StreamCompletionResponseAsync("Say", Connection, default, Options).ToListAsync();

        Assert.Equal("POST " + Base + "completions", _handler.Path(0));
        // The prompt is sent as a plain string, ahead of the model.
        Assert.Equal("""{"prompt":"Say","model":"gpt-4o"}""", _handler.Requests[0].Body);
        Assert.Equal(("done", 2, 1, "OpenAi"), (result.Result, result.InputTokens, result.OutputTokens, result.Provider));
        Assert.Equal(["a", "b"], tokens.Select(t => t.Content));
        Assert.True(tokens[1].IsComplete);
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Embeddings_OneInputAndSeveral_ComeBackFlat()
    {
        // The first answer holds one vector and the second holds two.
        var proxy = Proxy("""{"data":[{"embedding":[0.5,1]}]}""", """{"data":[{"embedding":[1,2]},{"embedding":[3,4]}]}""");

        var one = await proxy.CreateEmbeddingAsync("a", Connection, default, Options);
        var several = await proxy.CreateEmbeddingAsync(["a", "b"], Connection, default, Options);

        Assert.Equal("POST " + Base + "embeddings", _handler.Path(0));
        Assert.Equal("""{"input":"a","model":"gpt-4o"}""", _handler.Requests[0].Body);
        // A single input is sent as a JSON string, and several inputs as an array.
        Assert.Equal("""{"input":["a","b"],"model":"gpt-4o"}""", _handler.Requests[1].Body);
        Assert.Equal([0.5, 1], one);
        // The two returned vectors are joined end to end, not kept apart.
        Assert.Equal([1, 2, 3, 4], several);
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Image_AsksForBase64_AndDecodesIt()
    {
        var images = await Proxy("""{"data":[{"b64_json":"AQID"}]}""").GenerateImageAsync("a cat", Connection, default, Options);

        Assert.Equal("POST " + Base + "images/generations", _handler.Path(0));
        // The model from Options is not sent, and response_format b64_json asks for the image
        // inline as base64 rather than as a URL.
        Assert.Equal("""{"prompt":"a cat","response_format":"b64_json"}""", _handler.Requests[0].Body);
        Assert.Equal([1, 2, 3], Assert.Single(images));
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Transcription_PostsFormParts_AndReturnsText()
    {
        // The Temperature of 0.5f is expected in the form as 0.5, and the audio bytes as the text
        // sound.
        var text = await Proxy("""{"text":"hello"}""").TranscribeAudioAsync("sound"u8.ToArray(), "greeting", Connection, default, new AiSdkOptions { Model = "whisper-1", Temperature = 0.5f });

        var (request, body) = _handler.Requests.Single();
        Assert.Equal("POST " + Base + "audio/transcriptions", _handler.Path(0));
        Assert.StartsWith("multipart/form-data", request.Content!.Headers.ContentType!.ToString());
        // Each part is matched in the raw multipart text. The file part is named audio in the RFC
        // 5987 filename* form, and response_format json and language En are sent even though no
        // argument supplies them.
        foreach (var part in new[] { "filename*=utf-8''audio\r\n\r\nsound", "name=model\r\n\r\nwhisper-1", "name=prompt\r\n\r\ngreeting", "name=response_format\r\n\r\njson", "name=language\r\n\r\nEn", "name=temperature\r\n\r\n0.5" })
        {
            Assert.Contains(part, body);
        }

        Assert.Equal("hello", text);
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Threads_CreateGetUpdateDelete_AndUnknownIdThrows()
    {
        // Five answers: three thread bodies, the delete reply, and a bare 404 that the handler
        // turns into a Not Found status.
        var proxy = Proxy(Thread, Thread, Thread, """{"deleted":true}""", "404");

        var created = await proxy.CreateThreadAsync(Connection, default, Options);
        var got = await proxy.GetThreadAsync("thread_1", Connection, default, Options);
        var updated = await proxy.UpdateThreadAsync("thread_1", Connection, default, Options);
        await proxy.DeleteThreadAsync("thread_1", Connection, default, Options);
        // ThrowsAsync<Exception> requires exactly the type Exception, not a subclass, so a 404 for
        // a thread must surface as a plain Exception carrying the message checked below.
        var missing = await Assert.ThrowsAsync<Exception>(() => proxy.GetThreadAsync("thread_9", Connection, default, Options));

        // Only the first four paths are checked; an update is a POST to the thread's own URL.
        Assert.Equal(["POST " + Base + "threads", "GET " + Base + "threads/thread_1", "POST " + Base + "threads/thread_1", "DELETE " + Base + "threads/thread_1"], Enumerable.Range(0, 4).Select(_handler.Path));
        // Every thread call, including the failed one, must send OpenAI-Beta: assistants=v2.
        Assert.All(_handler.Requests, r => Assert.Equal("assistants=v2", r.Request.Headers.GetValues("OpenAI-Beta").Single()));
        // The same thread_1 body answers create, get and update, so all three must map alike,
        // including metadata k and the created_at seconds.
        Assert.All(new[] { created, got, updated }, t => Assert.Equal(("thread_1", "v", Created), (t.Id, t.Metadata!["k"], t.CreatedAt)));
        Assert.Equal("Thread with ID thread_9 not found.", missing.Message);
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Messages_CreateGetUpdateList()
    {
        // The list answer holds the fixture twice, with the second copy renamed to msg_2.
        var proxy = Proxy(Message, Message, Message, $$"""{"data":[{{Message}},{{Message.Replace("msg_1", "msg_2")}}]}""", "404");

        var created = await proxy.CreateMessageAsync("thread_1", "Hi", Connection, default, Options);
        var got = await proxy.GetMessageAsync("thread_1", "msg_1", Connection, default, Options);
        var updated = await proxy.UpdateMessageAsync("thread_1", "msg_1", Connection, default, Options);
        var list = await proxy.ListMessagesAsync("thread_1", Connection, default, Options);
        var missing = await Assert.ThrowsAsync<Exception>(() => proxy.GetMessageAsync("thread_1", "msg_9", Connection, default, Options));

        var messages = Base + "threads/thread_1/messages";
        Assert.Equal(["POST " + messages, "GET " + messages + "/msg_1", "POST " + messages + "/msg_1", "GET " + messages], Enumerable.Range(0, 4).Select(_handler.Path));
        // Creating a message sends only the user role and the content string.
        Assert.Equal("""{"role":"user","content":"Hi"}""", _handler.Requests[0].Body);
        // Content Hi must come from the nested text value, and ThreadId from the argument, since
        // the fixture has none.
        Assert.All(new[] { created, got, updated }, m => Assert.Equal(("msg_1", "thread_1", "user", "Hi", Created), (m.Id, m.ThreadId, m.Role, m.Content, m.CreatedAt)));
        Assert.Equal(["msg_1", "msg_2"], list.Select(m => m.Id));
        Assert.Equal("Message with ID msg_9 not found in thread thread_1.", missing.Message);
        AssertEachRequestSentTheToken(_handler);
    }

    [Fact]
    public async Task Runs_CreateGetUpdateListCancelSubmit_AndUnknownIdThrows()
    {
        // Seven answers: the fixture for create, get and update, a one-run list, a cancelled copy,
        // an in_progress copy, and then 404.
        var proxy = Proxy(Run, Run, Run, $$"""{"data":[{{Run}}]}""", Run.Replace("queued", "cancelled"), Run.Replace("queued", "in_progress"), "404");

        var created = await proxy.CreateRunAsync("thread_1", Connection, default, Options);
        var got = await proxy.GetRunAsync("thread_1", "run_1", Connection, default, Options);
        var updated = await proxy.UpdateRunAsync("thread_1", "run_1", Connection, default, Options);
        var list = await proxy.ListRunsAsync("thread_1", Connection, default, Options);
        var cancelled = await proxy.CancelRunAsync("thread_1", "run_1", Connection, default, Options);
        var submitted = await proxy.SubmitToolOutputsAsync("thread_1", "run_1", [new LLMToolOutput { ToolCallId = "c1", Output = "42" }], Connection, default, Options);
        // Unlike threads and messages, an unknown run must throw an HttpRequestException that
        // carries the 404 status.
        var missing = await Assert.ThrowsAsync<HttpRequestException>(() => proxy.GetRunAsync("thread_1", "run_9", Connection, default, Options));

        var run = Base + "threads/thread_1/runs";
        Assert.Equal(["POST " + run, "GET " + run + "/run_1", "POST " + run + "/run_1", "GET " + run, "POST " + run + "/run_1/cancel", "POST " + run + "/run_1/submit_tool_outputs"], Enumerable.Range(0, 6).Select(_handler.Path));
        // Tool outputs are sent with the snake_case keys tool_call_id and output.
        Assert.Equal("""{"tool_outputs":[{"tool_call_id":"c1","output":"42"}]}""", _handler.Requests[5].Body);
        Assert.All(new[] { created, got, updated, list.Single() }, r => Assert.Equal(("run_1", "thread_1", "asst_1", "queued", Created), (r.Id, r.ThreadId, r.AssistantId, r.Status, r.CreatedAt)));
        Assert.Equal(("cancelled", "in_progress"), (cancelled.Status, submitted.Status));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        AssertEachRequestSentTheToken(_handler);
    }
}
