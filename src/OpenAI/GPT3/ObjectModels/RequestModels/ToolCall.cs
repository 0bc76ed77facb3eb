/*
 * Wraps a function call; ToFunctionDefinition copies its name and arguments, and gives nulls when
 * no function is set.
 */
using System.Text.Json.Serialization;
using Selmerel.Core.AI.Tools;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class ToolCall
{
    [JsonPropertyName("function")] public FunctionCall? FunctionCall { get; set; }

    public FunctionDefinition ToFunctionDefinition() =>
        new() { Name = FunctionCall?.Name, Arguments = FunctionCall?.Arguments };
}
