/*
 * Groups the services as properties; OpenAIService returns itself from each one.
 */
namespace OpenAI.GPT3.Interfaces;

public interface IOpenAIService
{
    IChatCompletionService ChatCompletion { get; }
    ICompletionService Completions { get; }
    IEmbeddingService Embeddings { get; }
    IImageService Image { get; }
    IAudioService Audio { get; }
    IThreadService Threads { get; }
}
