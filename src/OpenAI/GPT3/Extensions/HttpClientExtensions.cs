/*
 * Sends prepared requests and turns the answers into objects, either as one JSON body or as a
 * sequence of server-sent event payloads. Both paths use the same JSON options and the same
 * failure rule: a non-success status throws, carrying the status code and the body text.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenAI.GPT3.Extensions;

public static class HttpClientExtensions
{
    /// <summary>
    /// Null members are left out when writing, so unset optional request fields are not sent; the
    /// same options also read the responses.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Throws an HttpRequestException carrying the status code on a non-success answer, except that
    /// a 404 gives null when nullIfNotFound is set.
    /// </summary>
    public static async Task<T?> SendAndReadAsAsync<T>(this HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken, bool nullIfNotFound = false)
    {
        using var response = await client.SendAsync(request, cancellationToken);
        // The 404 check must come before the success check, which would otherwise throw for it.
        if (nullIfNotFound && response.StatusCode == HttpStatusCode.NotFound)
        {
            return default;
        }

        await EnsureSuccessAsync(response, cancellationToken);
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken);
    }

    /// <summary>
    /// Reads the server-sent events as they arrive, one object for each "data: {json}" line, until "data: [DONE]".
    /// </summary>
    public static async IAsyncEnumerable<T> SendAndReadAsStreamAsync<T>(this HttpClient client, HttpRequestMessage request, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // ResponseHeadersRead returns once the headers arrive, so events can be yielded while the
        // body is still coming in.
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken));

        // The loop also ends cleanly at the end of the stream when no [DONE] line was sent.
        while (await reader.ReadLineAsync(cancellationToken) is { } line)
        {
            // Blank lines, event-name lines and comment lines are skipped.
            if (!line.StartsWith("data:"))
            {
                continue;
            }

            // For data: {"id":"x"} this leaves {"id":"x"}; the Trim also accepts data: with no
            // space after it.
            var data = line["data:".Length..].Trim();
            if (data == "[DONE]")
            {
                yield break;
            }

            yield return JsonSerializer.Deserialize<T>(data, JsonOptions)!;
        }
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            // A 429 answer, for example, gives the message "429 Too Many Requests: " followed by
            // the body, and the exception's StatusCode is set.
            throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {body}", null, response.StatusCode);
        }
    }
}
