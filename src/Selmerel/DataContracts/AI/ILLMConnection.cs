namespace Selmerel.DataContracts.AI;

/// <summary>
/// Handed in by the platform; AuthToken.Value is the bearer token sent with each request.
/// </summary>
public interface ILLMConnection
{
    AuthToken AuthToken { get; }
}
