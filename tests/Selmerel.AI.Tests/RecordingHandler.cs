using System.Net;
using System.Text;

namespace Selmerel.AI.Tests;

/// <summary>
/// Records each request with its body and answers with the next answer: JSON, server-sent events, or a bare status code such as "404".
/// </summary>
public class RecordingHandler(params string[] answers) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = [];

    public string Path(int index) => $"{Requests[index].Request.Method} {Requests[index].Request.RequestUri}";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add((request, body));
        var answer = answers[Requests.Count - 1];
        var status = int.TryParse(answer, out var code) ? (HttpStatusCode)code : HttpStatusCode.OK;
        return new HttpResponseMessage(status) { Content = new StringContent(answer, Encoding.UTF8, "application/json") };
    }
}
