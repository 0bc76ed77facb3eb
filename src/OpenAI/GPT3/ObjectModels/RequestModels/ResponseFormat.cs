/*
 * Holds the requested completion format, a type string plus an optional JSON schema, and converts
 * it to and from AiResponseFormat, mapping the nested schema through JsonSchema's static
 * converters only when one is present.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Selmerel.DataContracts;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

/// <summary>
/// ResponseFormat class representing the OpenAI ResponseFormat object
/// that describes the format we want the completion to return
/// </summary>
public class ResponseFormat
{
    [JsonPropertyName("type")]
    public string? Type { get; set; } = null;

    [JsonPropertyName("json_schema")]
    public JsonSchema? JsonSchema { get; set; } = null;

    public static ResponseFormat? FromAiResponseFormat(AiResponseFormat aiResponseFormat)
    {
        // A null input gives a null result instead of an empty format.
        if (aiResponseFormat == null)
        {
            return null;
        }
        
        return new ResponseFormat
        {
            Type = aiResponseFormat.Type,
            JsonSchema = aiResponseFormat.JsonSchema == null ? null : RequestModels.JsonSchema.FromAiJsonSchema(aiResponseFormat.JsonSchema)
        };
    }

    /// <summary>
    /// Always returns a new object; a null schema stays null instead of being converted.
    /// </summary>
    public AiResponseFormat ToAiResponseFormat()
    {
        return new AiResponseFormat 
        { 
            Type = Type, 
            JsonSchema = JsonSchema == null ? null : RequestModels.JsonSchema.ToAiJsonSchema(JsonSchema) 
        };
    }
}
