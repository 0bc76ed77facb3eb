/*
 * Adapts the platform's LLM completion and chat-completion interfaces onto an OpenAI-style client
 * set up for the DeepSeek provider. The constructor builds one client from the supplied
 * HttpClient, and every method reuses it, passing the connection's auth token and the options'
 * model on each call. Chat and text requests are built from the AiSdkOptions, then given the
 * messages or prompt, and are either awaited whole or streamed as tokens. Only the first choice of
 * each response is read. Batches run each conversation through the chat path, one after another.
 */
using System.Runtime.CompilerServices;
using Selmerel.Core.AI.Tools;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using OpenAI.GPT3;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.Managers;
using OpenAI.GPT3.ObjectModels;
using OpenAI.GPT3.ObjectModels.RequestModels;

namespace Selmerel.DataTransfer.AIFeatures.Helper_Classes;

public class DeepSeekServiceStandardProxy : ILLMCompletionService, ILLMChatCompletionService
    {
        /// <summary>
        ///     DeekSeek does not support most openAi features at this moment, but this serves a good start
        /// </summary>
        private readonly IOpenAIService _openAiService;

        public async Task<LLMCompletionResponse> GetChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, CancellationToken token,
            AiSdkOptions options)
        {
            // The request takes its settings from the options first; the messages are assigned
            // afterwards and replace whatever the options produced.
            var request = ChatCompletionCreateRequest.FromAiSdkOptions(options);

            // Only Role and Content are carried over from each LLMMessage.
            request.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();

            // When the connection has no AuthToken, null is passed in place of the key.
            var response = await _openAiService.ChatCompletion.CreateCompletion(request, null, connection.AuthToken?.Value, options.Model, token, false);
            // With no choices, both the tool calls and the Result below come out null.
            var functionCalls = response.Choices.FirstOrDefault()?.Message.ToolCalls;

            var result = new LLMCompletionResponse
            {
                Result = response.Choices.FirstOrDefault()?.Message.Content,
                OutputTokens = response.Usage.CompletionTokens,
                InputTokens = response.Usage.PromptTokens,
                LogProbs = null, // DeepSeek does not provide this
                PerplexityScore = null, // DeepSeek does not provide this
                FunctionCalls = functionCalls?.Select(t => t.ToFunctionDefinition()).ToArray(),
                Model = options.Model,
                Provider = "DeepSeek"
            };

            // Runs only after the token counts, model and provider are set on the result.
            result.CalculateAndSetCost();

            return result;
        }

        public async IAsyncEnumerable<StreamingToken> StreamChatCompletionAsync(List<LLMMessage> messages, ILLMConnection connection, [EnumeratorCancellation] CancellationToken token, AiSdkOptions options)
        {
            var request = ChatCompletionCreateRequest.FromAiSdkOptions(options);

            request.Messages = messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList();
            // Marks the request as streaming so the client returns chunks rather than one
            // response.
            request.Stream = true;

            var stream =
                _openAiService.ChatCompletion.CreateCompletionAsStream(request, options.Model, token, connection.AuthToken?.Value);

            await foreach (var response in stream)
            {
                var choice = response.Choices.FirstOrDefault();

                // Chunks without any choice are skipped and yield nothing.
                if (choice is { })
                {
                    // A token counts as complete once the chunk carries a non-blank finish reason,
                    // such as "stop"; earlier chunks have none, so IsComplete stays false for
                    // them.
                    yield return new StreamingToken
                    {
                        Content = choice.Delta?.Content,
                        IsComplete = !string.IsNullOrWhiteSpace(choice.FinishReason),
                        Model = response.Model,
                        FinishReason = choice.FinishReason
                    };
                }
            }
        }


        /// <summary>
        /// Each conversation is awaited before the next starts, so results keep input order. An
        /// empty batch list returns an empty list, and an exception ends the loop and discards
        /// results gathered so far.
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


        public async Task<LLMCompletionResponse> GetCompletionResponseAsync(string prompt, ILLMConnection connection, CancellationToken cancelationToken, AiSdkOptions options)
        {
            var request = CompletionCreateRequest.FromLLMOptions(options);

            request.Prompt = prompt;

            // Unlike the chat path, this result gets no Model or Provider and no cost calculation.
            var result = await _openAiService.Completions.CreateCompletion(request, options.Model, cancelationToken, connection.AuthToken?.Value);

            return new LLMCompletionResponse
            {
                Result = result.Choices.FirstOrDefault()?.Text,
                OutputTokens = result.Usage.CompletionTokens,
                InputTokens = result.Usage.PromptTokens,
                LogProbs = null,
                PerplexityScore = null,
                FunctionCalls = null
            };
        }

        public async IAsyncEnumerable<StreamingToken> StreamCompletionResponseAsync(string prompt, ILLMConnection connection, [EnumeratorCancellation] CancellationToken token, AiSdkOptions options)
        {
            var request = CompletionCreateRequest.FromLLMOptions(options);

            request.Prompt = prompt;
            // Marks the text-completion request as streaming, as in the chat stream.
            request.Stream = true;

            var stream =
                _openAiService.Completions.CreateCompletionAsStream(request, options?.Model, token, connection.AuthToken?.Value);

            await foreach (var response in stream)
            {
                var choice = response.Choices.FirstOrDefault();

                if (choice is { })
                {
                    yield return new StreamingToken
                    {
                        Content = choice.Text,
                        IsComplete = !string.IsNullOrWhiteSpace(choice.FinishReason),
                        Model = response.Model,
                        FinishReason = choice.FinishReason
                    };
                }
            }
        }

        /// <summary>
        /// The provider type set here routes every request of the shared client to DeepSeek.
        /// </summary>
        public DeepSeekServiceStandardProxy(HttpClient httpClient)
        {
            var options = new OpenAiOptions
            {
                ProviderType = ProviderType.DeepSeek,
            };

            _openAiService = new OpenAIService(options, httpClient);
        }
    }
