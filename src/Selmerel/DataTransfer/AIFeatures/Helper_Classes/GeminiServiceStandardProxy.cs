/*
 * Adapts the application's LLM completion and chat interfaces onto an OpenAI-style SDK client set
 * to the Gemini provider. Each method turns AiSdkOptions into an SDK request and fills in the
 * prompt or messages. It then sends the request with the model and the connection's auth token,
 * and maps the first returned choice back into the application's response or streaming token
 * types. One SDK service, built in the constructor, is shared by every call, and batch processing
 * reuses the single-chat path.
 */
using System.Runtime.CompilerServices;
using Selmerel.Core.AI.Tools;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using OpenAI.GPT3;
using OpenAI.GPT3.Extensions;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.Managers;
using OpenAI.GPT3.ObjectModels;
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.SharedModels;
using FunctionDefinition = Selmerel.Core.AI.Tools.FunctionDefinition;

namespace Selmerel.DataTransfer.AIFeatures.Helper_Classes;

public class GeminiServiceStandardProxy : ILLMCompletionService, ILLMChatCompletionService
{
    /// <summary>
    /// Built once in the constructor and used by every request method.
    /// </summary>
    private readonly IOpenAIService _openAiService;

    public async Task<LLMCompletionResponse> GetChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, CancellationToken token, AiSdkOptions options)
    {
        var sdkRequest = ChatCompletionCreateRequest.FromAiSdkOptions(options);
        // Only role and content are carried over from each message.
        sdkRequest.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();

        // The auth token is taken from the connection on each call, not from the client options.
        var response = await _openAiService.ChatCompletion.CreateCompletion(sdkRequest, null, connection.AuthToken?.Value, options.Model, token, false);

        // Only the first choice is read. With no choices, both Result and FunctionCalls end up
        // null.
        var toolCalls = response.Choices.FirstOrDefault()?.Message.ToolCalls;

        LLMCompletionResponse completionResponse = new()
        {
            Result = response.Choices.FirstOrDefault()?.Message.Content,
            OutputTokens = response.Usage.CompletionTokens,
            InputTokens = response.Usage.PromptTokens,
            LogProbs = null,
            PerplexityScore = null,
            FunctionCalls = toolCalls != null ? [..toolCalls.Select(t => t.ToFunctionDefinition())] : null,
            Model = options.Model,
            Provider = "Gemini"
        };

        // Called only after the response object is fully populated, including Model and the token
        // counts.
        completionResponse.CalculateAndSetCost();

        return completionResponse;
    }

    public async IAsyncEnumerable<StreamingToken> StreamChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, [EnumeratorCancellation] CancellationToken token, AiSdkOptions options)
    {
        var sdkRequest = ChatCompletionCreateRequest.FromAiSdkOptions(options);
        sdkRequest.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();
        sdkRequest.Stream = true;

        var stream = _openAiService.ChatCompletion.CreateCompletionAsStream(sdkRequest, options.Model, token, connection.AuthToken?.Value);

        await foreach (var item in stream)
        {
            // A chunk with no choices is skipped instead of yielding an empty token.
            var chatChoiceResponse = item.Choices.FirstOrDefault();
            if (chatChoiceResponse == null)
                continue;

            // A token is marked complete once its chunk carries a non-blank finish reason. If
            // Delta is null, Content is null.
            yield return new StreamingToken
            {
                Content = chatChoiceResponse.Delta?.Content,
                IsComplete = !string.IsNullOrWhiteSpace(chatChoiceResponse.FinishReason),
                Model = item.Model,
                FinishReason = chatChoiceResponse.FinishReason
            };
        }
    }

    public async Task<List<LLMCompletionResponse>> ProcessMessageBatchAsync(List<List<LLMMessage>> messageBatches, ILLMConnection connection, CancellationToken token, AiSdkOptions options)
    {
        var results = new List<LLMCompletionResponse>();
        // Conversations are sent one after another, and results keep the input order. An exception
        // in one conversation ends the loop, so no list is returned for any of them. An empty
        // batch list returns an empty list.
        foreach (var messages in messageBatches)
        {
            var result = await GetChatCompletionAsync(messages, connection, token, options);
            results.Add(result);
        }
        return results;
    }

    public async Task<LLMCompletionResponse> GetCompletionResponseAsync(string prompt, ILLMConnection connection, CancellationToken cancelationToken, AiSdkOptions options)
    {
        var sdkRequest = CompletionCreateRequest.FromLLMOptions(options);
        sdkRequest.Prompt = prompt;

        var response = await _openAiService.Completions.CreateCompletion(sdkRequest, options.Model, cancelationToken, connection.AuthToken?.Value);

        // Unlike the chat path, this response leaves Model and Provider unset and computes no
        // cost.
        return new LLMCompletionResponse
        {
            Result = response.Choices.FirstOrDefault()?.Text,
            OutputTokens = response.Usage.CompletionTokens,
            InputTokens = response.Usage.PromptTokens,
            LogProbs = null,
            PerplexityScore = null,
        };
    }

    public async IAsyncEnumerable<StreamingToken> StreamCompletionResponseAsync(string prompt, ILLMConnection connection, [EnumeratorCancellation] CancellationToken token, AiSdkOptions? options = null)
    {
        var sdkRequest = CompletionCreateRequest.FromLLMOptions(options);
        sdkRequest.Prompt = prompt;
        sdkRequest.Stream = true;

        // When options is null, the model argument is null.
        var stream = _openAiService.Completions.CreateCompletionAsStream(sdkRequest, options?.Model, token, connection.AuthToken?.Value);

        await foreach (var item in stream)
        {
            var choiceResponse = item.Choices.FirstOrDefault();
            if (choiceResponse == null)
                continue;

            yield return new StreamingToken
            {
                Content = choiceResponse.Text,
                IsComplete = !string.IsNullOrWhiteSpace(choiceResponse.FinishReason),
                Model = item.Model,
                FinishReason = choiceResponse.FinishReason
            };
        }
    }

    /// <summary>
    /// Selects the Gemini provider in the SDK options. The HttpClient supplied by the caller is
    /// passed to the SDK service.
    /// </summary>
    public GeminiServiceStandardProxy(HttpClient httpClient)
    {
        var options = new OpenAiOptions
        {
            ProviderType = ProviderType.Gemini,
        };

        _openAiService = new OpenAIService(options, httpClient);
    }
}
