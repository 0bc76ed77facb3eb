/*
 * A chat or thread message; Role and Content start as empty strings, and the other fields as null
 * or default.
 */
namespace Selmerel.DataContracts.AI;

public class LLMMessage
{
    public string? Id { get; set; }
    public string? ThreadId { get; set; }
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public Dictionary<string, string>? Metadata { get; set; }
}
