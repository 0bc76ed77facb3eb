namespace Selmerel.DataContracts.AI;

/// <summary>
/// Handed in by the platform; AuthToken.Value is the bearer token sent with each chat request.
/// </summary>
public interface ILLMConnection
{
    AuthToken AuthToken { get; }
}
