/*
 * Checks the DeepSeek and Gemini proxies with the canned answers shared from OpenAiProxyTests. The
 * HttpClient has no BaseAddress, so each proxy must send to its provider's own address, and every
 * request must still carry the connection's bearer token. A second test checks that the
 * temperature and the response format, with its JSON schema, reach the chat request body.
 */
using System.Text.Json.Nodes;
using OpenAI.GPT3.Managers;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using Selmerel.DataTransfer.AIFeatures.Helper_Classes;
using Xunit;
using static Selmerel.AI.Tests.OpenAiProxyTests;

namespace Selmerel.AI.Tests;

public class ProviderProxyTests
{
    private static readonly TestConnection Connection = new();

    [Theory]
    [InlineData("DeepSeek", "https://api.deepseek.com/v1/")]
    [InlineData("Gemini", "https://generativelanguage.googleapis.com/v1beta/openai/")]
    public async Task ChatPromptAndStreams_GoToTheProvidersAddress_WithTheToken(string provider, string address)
    {
        // Answers in call order are chat, prompt, chat stream and prompt stream; only the first
        // three URLs are checked.
        var handler = new RecordingHandler(ChatAnswer("Hi"), Completion, ChatStream, PromptStream);
        var client = new HttpClient(handler);
        // The proxy is held as object and cast to each interface, so both types must implement
        // ILLMChatCompletionService and ILLMCompletionService.
        object proxy = provider == "DeepSeek" ? new DeepSeekServiceStandardProxy(client) : new GeminiServiceStandardProxy(client);
        var options = new AiSdkOptions { Model = "m" };

        var chat = await ((ILLMChatCompletionService)proxy).GetChatCompletionAsync(User("Hello"), Connection, default, options);
        var prompt = await ((ILLMCompletionService)proxy).GetCompletionResponseAsync("Say", Connection, default, options);
        var tokens = await ((ILLMChatCompletionService)proxy).StreamChatCompletionAsync(User("Hello"), Connection, default, options).ToListAsync();
        var promptTokens = await ((ILLMCompletionService)proxy).StreamCompletionResponseAsync("Say", Connection, default, options).ToListAsync();

        Assert.Equal(["POST " + address + "chat/completions", "POST " + address + "completions", "POST " + address + "chat/completions"], Enumerable.Range(0, 3).Select(handler.Path));
        AssertEachRequestSentTheToken(handler);
        // Provider is expected to equal the InlineData name, DeepSeek or Gemini.
        Assert.Equal(("Hi", provider, "m"), (chat.Result, chat.Provider, chat.Model));
        Assert.Equal("done", prompt.Result);
        Assert.Equal(["Hel", "lo"], tokens.Select(t => t.Content));
        // The model and finish reason of the final chunk must be carried onto the last token.
        Assert.Equal(("m", "stop"), (tokens[1].Model, tokens[1].FinishReason));
        Assert.Equal(["a", "b"], promptTokens.Select(t => t.Content));
    }

    [Fact]
    public async Task ResponseFormatWithJsonSchema_ReachesTheRequestBody()
    {
        var handler = new RecordingHandler(ChatAnswer("{}"));
        var schema = new AiJsonSchema { Strict = true, Name = "answer", Schema = JsonNode.Parse("""{"type":"object"}""")!.AsObject() };
        var options = new AiSdkOptions { Model = "m", Temperature = 0.2f, ResponseFormat = new AiResponseFormat { Type = "json_schema", JsonSchema = schema } };

        await new GeminiServiceStandardProxy(new HttpClient(handler)).GetChatCompletionAsync(User("Hello"), Connection, default, options);

        // The Temperature of 0.2f must serialize as 0.2. The schema is nested under json_schema,
        // with strict, name and schema in that order.
        Assert.Contains("""temperature":0.2,"response_format":{"type":"json_schema","json_schema":{"strict":true,"name":"answer","schema":{"type":"object"}}}""", handler.Requests.Single().Body);
    }
}
