/*
 * A named JSON Schema that the answer should follow, sent under json_schema.
 */
using System.Text.Json.Nodes;

namespace Selmerel.DataContracts;

public class AiJsonSchema
{
    public bool? Strict { get; set; }
    public string? Name { get; set; }
    public JsonObject? Schema { get; set; }
}
