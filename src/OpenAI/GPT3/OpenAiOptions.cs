using OpenAI.GPT3.ObjectModels;

namespace OpenAI.GPT3;

public class OpenAiOptions
{
    public ProviderType ProviderType { get; set; } = ProviderType.OpenAi;

    /// <summary>
    /// Where requests go when the HttpClient handed to the service has no BaseAddress of its own.
    /// </summary>
    public string BaseAddress => ProviderType switch
    {
        ProviderType.DeepSeek => "https://api.deepseek.com/v1/",
        ProviderType.Gemini => "https://generativelanguage.googleapis.com/v1beta/openai/",
        _ => "https://api.openai.com/v1/",
    };
}
