/*
 * Recursive schema node whose items nest another Schema; it defaults to type "string",
 * additionalProperties false and an empty required list, so these appear unless overwritten.
 */
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.ObjectModels.RequestModels;

public class Schema
{
	[JsonPropertyName("items")]
	public Schema Items { get; set; }

	[JsonPropertyName("properties")]
	public object Properties { get; set; }

	[JsonPropertyName("type")]
	public virtual string Type { get; set; } = "string";

	[JsonPropertyName("additionalProperties")]
	public bool? AdditionalProperties { get; set; } = false;

	[JsonPropertyName("required")]
	public List<string> Required { get; set; } = new();
}
