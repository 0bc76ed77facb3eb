/*
 * Per-call model, temperature and response format; null values are left out of chat requests.
 */
namespace Selmerel.DataContracts;

public class AiSdkOptions
{
    public string? Model { get; set; }
    public float? Temperature { get; set; }
    public AiResponseFormat? ResponseFormat { get; set; }
}
