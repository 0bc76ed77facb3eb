/*
 * Holds the bearer token value that an ILLMConnection carries.
 */
namespace Selmerel.DataContracts.AI;

public class AuthToken
{
    public string? Value { get; set; }
}
