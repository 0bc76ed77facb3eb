/*
 * Declares transcription of audio bytes into text, with an optional per-call API key.
 */
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Interfaces;

public interface IAudioService
{
    Task<AudioCreateTranscriptionResponse> CreateTranscription(AudioCreateTranscriptionRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
}
