/*
 * A thread kept on the server: its id, creation time and string metadata.
 */
namespace Selmerel.DataContracts.AI;

public class LLMThread
{
    public string? Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public Dictionary<string, string>? Metadata { get; set; }
}
