/*
 * Enumerates three providers: OpenAi, DeepSeek and Gemini.
 */
namespace OpenAI.GPT3.ObjectModels;

public enum ProviderType
{
    OpenAi,
    DeepSeek,
    Gemini
}
