// A stand-in for the OpenAI, DeepSeek and Gemini servers, for running the library on a machine that can't reach them.
// It serves under /v1/ the endpoints that the library's client calls and computes every answer from the request:
// replies echo the input, embeddings count characters, images are the prompt's bytes as a greyscale PGM, and a
// transcript is the uploaded file read as text. Threads, messages and runs are kept in memory until it stops.
using System.Text;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var v1 = app.MapGroup("/v1");
// All /v1 requests run one at a time here, because this filter holds one shared lock around each
// one, whereas the real services serve requests concurrently.
var gate = new SemaphoreSlim(1);
v1.AddEndpointFilter(async (context, next) =>
{
    await gate.WaitAsync();
    try { return await next(context); } finally { gate.Release(); }
});

var items = new List<JsonObject>();
var lastId = 0;

v1.MapPost("/chat/completions", (JsonObject body, HttpContext http) =>
{
    var contents = body["messages"]!.AsArray().Select(m => (string?)m!["content"]).ToList();
    return Complete(http, body, string.Join(' ', contents), "You said: " + contents.LastOrDefault(), true);
});
v1.MapPost("/completions", (JsonObject body, HttpContext http) =>
    Complete(http, body, (string?)body["prompt"], "You said: " + (string?)body["prompt"], false));

v1.MapPost("/embeddings", (JsonObject body) =>
{
    List<string> inputs = body["input"] is JsonArray list ? list.Select(i => (string)i!).ToList() : [(string)body["input"]!];
    var data = inputs.Select((text, index) => new { @object = "embedding", index, embedding = Embed(text) });
    return Results.Json(new { @object = "list", model = (string?)body["model"], data, usage = new { prompt_tokens = inputs.Sum(Words), total_tokens = inputs.Sum(Words) } });
});

v1.MapPost("/images/generations", (JsonObject body) =>
{
    var pixels = Encoding.UTF8.GetBytes((string?)body["prompt"] ?? "");
    var image = Encoding.ASCII.GetBytes($"P5\n{pixels.Length} 1\n255\n").Concat(pixels).ToArray();
    return Results.Json(new { created = Now(), data = new[] { new { b64_json = Convert.ToBase64String(image) } } });
});

v1.MapPost("/audio/transcriptions", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    using var reader = new StreamReader(form.Files["file"]!.OpenReadStream());
    return Results.Json(new { text = await reader.ReadToEndAsync() });
});

v1.MapPost("/threads", (JsonObject body) =>
{
    var thread = Add("thread", "thread", body["metadata"], new JsonObject());
    foreach (var message in body["messages"]?.AsArray() ?? [])
    {
        AddMessage((string)thread["id"]!, message!);
    }

    return Results.Json(thread);
});
v1.MapGet("/threads/{threadId}", (string threadId) => Found(Find("thread", threadId)));
v1.MapPost("/threads/{threadId}", (string threadId, JsonObject body) => Found(Find("thread", threadId), Metadata(body)));
v1.MapDelete("/threads/{threadId}", (string threadId) =>
{
    if (Find("thread", threadId) is null)
    {
        return Found(null);
    }

    items.RemoveAll(i => (string?)i["id"] == threadId || (string?)i["thread_id"] == threadId);
    return Results.Json(new { id = threadId, @object = "thread.deleted", deleted = true });
});

v1.MapPost("/threads/{threadId}/messages", (string threadId, JsonObject body) =>
    Find("thread", threadId) is null ? Found(null) : Results.Json(AddMessage(threadId, body)));
v1.MapGet("/threads/{threadId}/messages", (string threadId) => List("thread.message", threadId));
v1.MapGet("/threads/{threadId}/messages/{messageId}", (string threadId, string messageId) => Found(Find("thread.message", messageId, threadId)));
v1.MapPost("/threads/{threadId}/messages/{messageId}", (string threadId, string messageId, JsonObject body) =>
    Found(Find("thread.message", messageId, threadId), Metadata(body)));

// The run is stored without checking assistant_id, unlike the OpenAI API, which rejects a run
// request that lacks it.
v1.MapPost("/threads/{threadId}/runs", (string threadId, JsonObject body) =>
    Find("thread", threadId) is null ? Found(null) : Results.Json(Add("thread.run", "run", body["metadata"], new JsonObject
    {
        ["thread_id"] = threadId,
        ["assistant_id"] = (string?)body["assistant_id"],
        ["status"] = "queued",
    })));
v1.MapGet("/threads/{threadId}/runs", (string threadId) => List("thread.run", threadId));
v1.MapGet("/threads/{threadId}/runs/{runId}", (string threadId, string runId) => Found(Find("thread.run", runId, threadId)));
v1.MapPost("/threads/{threadId}/runs/{runId}", (string threadId, string runId, JsonObject body) =>
    Found(Find("thread.run", runId, threadId), Metadata(body)));
// Cancelling sets cancelled at once here, while the OpenAI API first answers with cancelling and
// finishes later.
v1.MapPost("/threads/{threadId}/runs/{runId}/cancel", (string threadId, string runId) =>
    Found(Find("thread.run", runId, threadId), new JsonObject { ["status"] = "cancelled" }));
// Tool outputs are accepted here for a run in any status; the OpenAI API accepts them only while
// the run's status is requires_action.
v1.MapPost("/threads/{threadId}/runs/{runId}/submit_tool_outputs", (string threadId, string runId, JsonObject body) =>
    Found(Find("thread.run", runId, threadId), new JsonObject { ["tool_outputs"] = body["tool_outputs"]?.DeepClone(), ["status"] = "in_progress" }));

app.Run();

long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

int Words(string? text) => text?.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length ?? 0;

double[] Embed(string text)
{
    var buckets = new double[8];
    foreach (var character in text)
    {
        buckets[character % buckets.Length]++;
    }

    return buckets;
}

async Task<IResult> Complete(HttpContext http, JsonObject body, string? input, string reply, bool chat)
{
    JsonObject Choice(string text, string? finishReason) => chat
        ? new JsonObject { ["index"] = 0, [(bool?)body["stream"] == true ? "delta" : "message"] = new JsonObject { ["role"] = "assistant", ["content"] = text }, ["finish_reason"] = finishReason }
        : new JsonObject { ["index"] = 0, ["text"] = text, ["finish_reason"] = finishReason };
    var id = $"cmpl_{++lastId}";
    JsonObject Answer(JsonObject choice) => new()
    {
        ["id"] = id,
        ["object"] = chat ? "chat.completion" : "text_completion",
        ["created"] = Now(),
        ["model"] = (string?)body["model"],
        ["choices"] = new JsonArray(choice),
        ["usage"] = new JsonObject { ["prompt_tokens"] = Words(input), ["completion_tokens"] = Words(reply), ["total_tokens"] = Words(input) + Words(reply) },
    };

    if ((bool?)body["stream"] != true)
    {
        return Results.Json(Answer(Choice(reply, "stop")));
    }

    http.Response.ContentType = "text/event-stream";
    var words = reply.Split(' ');
    for (var i = 0; i < words.Length; i++)
    {
        // Each chunk here keeps object chat.completion, the assistant role and a usage block; the
        // OpenAI API labels stream chunks chat.completion.chunk and by default sends no usage in
        // them.
        var chunk = Answer(Choice((i == 0 ? "" : " ") + words[i], i == words.Length - 1 ? "stop" : null));
        await http.Response.WriteAsync($"data: {chunk.ToJsonString()}\n\n");
        await http.Response.Body.FlushAsync();
    }

    await http.Response.WriteAsync("data: [DONE]\n\n");
    return Results.Empty;
}

JsonObject Add(string type, string prefix, JsonNode? metadata, JsonObject item)
{
    item["id"] = $"{prefix}_{++lastId}";
    item["object"] = type;
    item["created_at"] = Now();
    item["metadata"] = metadata?.DeepClone() ?? new JsonObject();
    items.Add(item);
    return item;
}

JsonObject AddMessage(string threadId, JsonNode message) => Add("thread.message", "msg", message["metadata"], new JsonObject
{
    ["thread_id"] = threadId,
    ["role"] = (string?)message["role"],
    ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = new JsonObject { ["value"] = (string?)message["content"] } }),
});

JsonObject? Metadata(JsonObject body) => body["metadata"] is { } metadata ? new JsonObject { ["metadata"] = metadata.DeepClone() } : null;

JsonObject? Find(string type, string id, string? threadId = null) => items.FirstOrDefault(i =>
    (string?)i["object"] == type && (string?)i["id"] == id && (threadId == null || (string?)i["thread_id"] == threadId));

IResult List(string type, string threadId) => Find("thread", threadId) is null
    ? Found(null)
    : Results.Json(new { @object = "list", data = items.Where(i => (string?)i["object"] == type && (string?)i["thread_id"] == threadId), has_more = false });

IResult Found(JsonObject? item, JsonObject? changes = null)
{
    if (item is null)
    {
        return Results.Json(new { error = new { message = "Not found." } }, statusCode: 404);
    }

    foreach (var (name, value) in changes ?? [])
    {
        item[name] = value?.DeepClone();
    }

    return Results.Json(item);
}
