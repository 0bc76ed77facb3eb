using Selmerel.Core.AI.Tools;

namespace Selmerel.DataContracts.AI;

public class LLMCompletionResponse
{
    /// <summary>
    /// List prices in US dollars per million tokens: (input, output).
    /// </summary>
    private static readonly Dictionary<string, (decimal Input, decimal Output)> PricesPerMillionTokens = new()
    {
        ["gpt-4o"] = (2.50m, 10.00m),
        ["gpt-4o-mini"] = (0.15m, 0.60m),
        ["deepseek-chat"] = (0.27m, 1.10m),
        ["gemini-2.0-flash"] = (0.10m, 0.40m),
    };

    public string? Result { get; set; }
    public int InputTokens { get; set; }
    public int OutputTokens { get; set; }
    public double[]? LogProbs { get; set; }
    public double? PerplexityScore { get; set; }
    public FunctionDefinition[]? FunctionCalls { get; set; }
    public string? Model { get; set; }
    public string? Provider { get; set; }
    public decimal? Cost { get; set; }

    /// <summary>
    /// Prices InputTokens and OutputTokens for Model; a model not in the table leaves Cost null.
    /// </summary>
    public void CalculateAndSetCost()
    {
        Cost = Model != null && PricesPerMillionTokens.TryGetValue(Model, out var price)
            ? (InputTokens * price.Input + OutputTokens * price.Output) / 1_000_000m
            : null;
    }
}
