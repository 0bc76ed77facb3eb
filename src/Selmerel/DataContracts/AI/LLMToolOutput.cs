/*
 * A tool call's result, matched to that call by ToolCallId.
 */
namespace Selmerel.DataContracts.AI;

public class LLMToolOutput
{
    public string? ToolCallId { get; set; }
    public string? Output { get; set; }
}
