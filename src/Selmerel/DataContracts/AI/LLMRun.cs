/*
 * One run on a thread, with status text such as queued, cancelled or in_progress.
 */
namespace Selmerel.DataContracts.AI;

public class LLMRun
{
    public string? Id { get; set; }
    public string? ThreadId { get; set; }
    public string? AssistantId { get; set; }
    public string? Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public Dictionary<string, string>? Metadata { get; set; }
}
