/*
 * One streamed piece of text; IsComplete and FinishReason mark the last one.
 */
namespace Selmerel.DataContracts.AI;

public class StreamingToken
{
    public string? Content { get; set; }
    public bool IsComplete { get; set; }
    public string? Model { get; set; }
    public string? FinishReason { get; set; }
}
