/*
 * Declares image generation from a prompt, with an optional per-call key.
 */
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.ResponseModels;

namespace OpenAI.GPT3.Interfaces;

public interface IImageService
{
    Task<ImageCreateResponse> CreateImage(ImageCreateRequest request, CancellationToken cancellationToken = default, string? apiKey = null);
}
