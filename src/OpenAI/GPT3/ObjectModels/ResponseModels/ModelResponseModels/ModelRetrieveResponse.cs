using OpenAI.GPT3.ObjectModels.ResponseModels.EngineResponseModels;

namespace OpenAI.GPT3.ObjectModels.ResponseModels.ModelResponseModels
{
    /// <summary>
    ///     Retrieve a model instance, providing basic information about the model such as the owner and permissioning.
    /// </summary>
    public record ModelRetrieveResponse : ModelResponse;
}
