/*
 * Builds a URL query string from an object's public instance properties that carry a
 * JsonPropertyName attribute, percent-escaping each name and value and skipping properties whose
 * value is null; a null object yields an empty string.
 */
using System.Reflection;
using System.Text;
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.Managers;

public static class QueryStringExtensions
{
	public static string ToQueryString(this object obj)
	{
		if (obj == null)
		{
			return string.Empty;
		}

		var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
		.Where(p => p.GetCustomAttribute<JsonPropertyNameAttribute>() != null);

		var queryString = new StringBuilder("?");
		foreach (var property in properties)
		{
			var jsonPropertyAttribute = property
				.GetCustomAttribute<JsonPropertyNameAttribute>();
			var name = jsonPropertyAttribute?.Name;
			var value = property.GetValue(obj);

			if (name != null && value != null)
			{
				queryString.Append(Uri.EscapeDataString(name));
				queryString.Append('=');
				queryString.Append(Uri.EscapeDataString(value.ToString()!));
				queryString.Append('&');
			}
		}

		// Drops the trailing '&', so "?limit=20&" becomes "?limit=20"; when nothing was appended
		// the result stays "?".
		if (queryString.Length > 1)
		{
			queryString.Length--;
		}

		return queryString.ToString();
	}
}
