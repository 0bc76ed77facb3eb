/*
 * The requested answer format: a type such as json_schema, plus its schema.
 */
namespace Selmerel.DataContracts;

public class AiResponseFormat
{
    public string? Type { get; set; }
    public AiJsonSchema? JsonSchema { get; set; }
}
