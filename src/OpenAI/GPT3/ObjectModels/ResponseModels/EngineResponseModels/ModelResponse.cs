/*
 * Declares a record with no members and no serialized fields.
 */
namespace OpenAI.GPT3.ObjectModels.ResponseModels.EngineResponseModels;

public record ModelResponse;
