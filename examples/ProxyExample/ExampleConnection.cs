/*
 * Supplies a fixed token string, wrapped in an AuthToken, as an ILLMConnection.
 */
using Selmerel.DataContracts.AI;

namespace ProxyExample;

public class ExampleConnection(string token) : ILLMConnection
{
    public AuthToken AuthToken { get; } = new() { Value = token };
}
