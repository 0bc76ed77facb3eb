/*
 * Gives tests an ILLMConnection with a fixed fake token.
 */
using Selmerel.DataContracts.AI;

namespace Selmerel.AI.Tests;

public class TestConnection : ILLMConnection
{
    public AuthToken AuthToken { get; } = new() { Value = "sk-test" };
}
