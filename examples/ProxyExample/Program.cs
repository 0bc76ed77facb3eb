/*
 * Runs each of the three provider proxies through chat, streamed chat, batch, completion and
 * streamed completion calls. It then calls the OpenAI proxy alone for embeddings, an image, a
 * transcription and a full thread, message and run lifecycle. All three proxies share one
 * HttpClient. Every call gets the same connection, a token that never cancels, and an options
 * object that picks the model.
 */
using System.Text;
using OpenAI.GPT3.Managers;
using ProxyExample;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using Selmerel.DataTransfer.AIFeatures.Helper_Classes;

// With no command-line argument the local default is used; a given argument must be an absolute
// URI or the Uri constructor throws.
var http = new HttpClient { BaseAddress = new Uri(args.FirstOrDefault() ?? "http://127.0.0.1:5080/v1/") };
var connection = new ExampleConnection("sk-example");
// CancellationToken.None never signals, so no call here can be cancelled.
var token = CancellationToken.None;
var openAi = new OpenAiServiceStandardProxy(http);
var deepSeek = new DeepSeekServiceStandardProxy(http);
var gemini = new GeminiServiceStandardProxy(http);
// Builds a one-message conversation whose single message has the user role.
List<LLMMessage> Ask(string text) => [new() { Role = "user", Content = text }];

// Each tuple passes the same proxy twice, once typed as the chat service and once as the
// completion service, so every proxy type must implement both interfaces; the name string is used
// only in printed lines.
foreach (var (name, chat, prompt, model) in new (string, ILLMChatCompletionService, ILLMCompletionService, string)[]
         { ("OpenAi", openAi, openAi, "gpt-4o-mini"), ("DeepSeek", deepSeek, deepSeek, "deepseek-chat"), ("Gemini", gemini, gemini, "gemini-2.0-flash") })
{
    // Temperature 0.2 is applied to every call for this provider, and only the model differs
    // between providers.
    var options = new AiSdkOptions { Model = model, Temperature = 0.2f };
    var answer = await chat.GetChatCompletionAsync(Ask("Hello there"), connection, token, options);
    Console.WriteLine($"{name} chat: {answer.Result} ({answer.InputTokens} in, {answer.OutputTokens} out, provider {answer.Provider}, cost {answer.Cost})");
    // The whole stream is drained into a list before printing; a piece flagged IsComplete gets a
    // trailing period, so pieces "Hi" and "there", with the last one flagged, print as
    // [Hi|there.].
    var streamed = await chat.StreamChatCompletionAsync(Ask("Stream this"), connection, token, options).Select(t => t.Content + (t.IsComplete ? "." : "")).ToListAsync();
    Console.WriteLine($"  streamed chat: [{string.Join("|", streamed)}]");
    // Two one-message conversations go in one batch call, and their Result values print in the
    // order returned, joined by a slash.
    var batch = await chat.ProcessMessageBatchAsync([Ask("one"), Ask("two")], connection, token, options);
    Console.WriteLine($"  batch: {string.Join(" / ", batch.Select(b => b.Result))}");
    var completion = await prompt.GetCompletionResponseAsync("Complete me", connection, token, options);
    Console.WriteLine($"  completion: {completion.Result} ({completion.InputTokens} in, {completion.OutputTokens} out)");
    var tokens = await prompt.StreamCompletionResponseAsync("Stream me", connection, token, options).Select(t => t.Content).ToListAsync();
    Console.WriteLine($"  streamed completion: [{string.Join("|", tokens)}]");
}

// These options set only a model and serve every OpenAI-only call below except the transcription,
// which passes its own model.
var openAiOptions = new AiSdkOptions { Model = "gpt-4o-mini" };
// The same method is called with a single string and with a two-string list, and the lengths of
// both results print side by side.
var one = await openAi.CreateEmbeddingAsync("hello", connection, token, openAiOptions);
var two = await openAi.CreateEmbeddingAsync(["hello", "world"], connection, token, openAiOptions);
Console.WriteLine($"Embedding lengths: {one.Length} for one input, {two.Length} for two");
// Single throws unless exactly one image comes back.
var image = (await openAi.GenerateImageAsync("a small cat", connection, token, openAiOptions)).Single();
Console.WriteLine($"Image: {image.Length} bytes");
// The UTF-8 bytes of a short text are sent as the audio input, with a separate options object
// naming the transcription model.
var transcript = await openAi.TranscribeAudioAsync(Encoding.UTF8.GetBytes("spoken words"), "a greeting", connection, token, new AiSdkOptions { Model = "whisper-1" });
Console.WriteLine($"Transcript: {transcript}");

// The u format prints the time as yyyy-MM-dd HH:mm:ssZ without converting it to UTC first.
void Show(string what, string? id, string? detail, DateTime createdAt) => Console.WriteLine($"{what}: {id} {detail} created {createdAt:u}");

// Each thread call reuses the Id of the last returned thread, so the thread must exist before any
// message or run call; the null-forgiving operator only silences warnings and checks nothing.
var thread = await openAi.CreateThreadAsync(connection, token, openAiOptions);
Show("Thread created", thread.Id, null, thread.CreatedAt);
thread = await openAi.GetThreadAsync(thread.Id!, connection, token, openAiOptions);
Show("Thread got", thread.Id, null, thread.CreatedAt);
thread = await openAi.UpdateThreadAsync(thread.Id!, connection, token, openAiOptions);
Show("Thread updated", thread.Id, null, thread.CreatedAt);
// Message calls chain the same way, each taking the Id returned by the call before it.
var message = await openAi.CreateMessageAsync(thread.Id!, "What is two and two?", connection, token, openAiOptions);
message = await openAi.GetMessageAsync(thread.Id!, message.Id!, connection, token, openAiOptions);
message = await openAi.UpdateMessageAsync(thread.Id!, message.Id!, connection, token, openAiOptions);
foreach (var listed in await openAi.ListMessagesAsync(thread.Id!, connection, token, openAiOptions))
{
    Show("Message", listed.Id, $"{listed.Role}: {listed.Content}", listed.CreatedAt);
}

// Runs follow the same pattern; the tool output names a fixed call id and answer, and the status
// prints after submitting and again after cancelling.
var run = await openAi.CreateRunAsync(thread.Id!, connection, token, openAiOptions);
run = await openAi.GetRunAsync(thread.Id!, run.Id!, connection, token, openAiOptions);
run = await openAi.UpdateRunAsync(thread.Id!, run.Id!, connection, token, openAiOptions);
run = await openAi.SubmitToolOutputsAsync(thread.Id!, run.Id!, [new LLMToolOutput { ToolCallId = "call_1", Output = "4" }], connection, token, openAiOptions);
Show("Run after tool outputs", run.Id, run.Status, run.CreatedAt);
run = await openAi.CancelRunAsync(thread.Id!, run.Id!, connection, token, openAiOptions);
Show("Run after cancel", run.Id, run.Status, run.CreatedAt);
foreach (var listed in await openAi.ListRunsAsync(thread.Id!, connection, token, openAiOptions))
{
    Show("Run", listed.Id, listed.Status, listed.CreatedAt);
}

// The thread is deleted last, since every call above needs its Id.
await openAi.DeleteThreadAsync(thread.Id!, connection, token, openAiOptions);
Console.WriteLine($"Thread {thread.Id} deleted");
