using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Selmerel.DataContracts;

namespace OpenAI.GPT3.ObjectModels.RequestModels
{
	/// <summary>
	/// JsonSchema class representing the OpenAI ResponseFormat object
	/// that describes the schema we want the completion to return
	/// </summary>
	public class JsonSchema
	{
        [JsonPropertyName("strict")]
        public bool? Strict { get; set; }
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("schema")]
        public JsonObject? Schema { get; set; }

        /// <summary>
        /// Callers must pass a non-null schema. ResponseFormat checks for null before calling this.
        /// </summary>
        public static JsonSchema FromAiJsonSchema(AiJsonSchema aiJsonSchema)
        {
			return new JsonSchema {
				Strict = aiJsonSchema.Strict,
				Name = aiJsonSchema.Name,
				Schema = aiJsonSchema.Schema,
			};
		}

		/// <summary>
		/// This reverses FromAiJsonSchema. The three fields map one to one, so a field added on
		/// either side must be added in both methods.
		/// </summary>
		public static AiJsonSchema ToAiJsonSchema(JsonSchema jsonSchema)
        {
			return new AiJsonSchema 
			{ 
				Strict = jsonSchema.Strict, 
				Name = jsonSchema.Name, 
				Schema = jsonSchema.Schema
			};
        }
	}
}
