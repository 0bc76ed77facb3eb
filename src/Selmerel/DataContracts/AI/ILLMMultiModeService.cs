/*
 * Embeddings, image generation and audio transcription. Both embedding overloads return one flat
 * array, and for several inputs the tests expect the vectors joined end to end. Images come back
 * as decoded bytes, one array per image.
 */
namespace Selmerel.DataContracts.AI;

public interface ILLMMultiModeService
{
    Task<double[]> CreateEmbeddingAsync(string input, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options);

    Task<double[]> CreateEmbeddingAsync(string[] input, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options);

    Task<List<byte[]>> GenerateImageAsync(string prompt, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options);

    Task<string> TranscribeAudioAsync(byte[] audioData, string prompt, ILLMConnection connection, CancellationToken cancellationToken, AiSdkOptions options);
}
