/*
 * Tests three rules: completion cost comes from a per-model price table, pagination requests
 * become query strings holding only set values, and the standard OpenAI proxy throws
 * HttpRequestException with the status code of a non-success answer.
 */
using System.Net;
using OpenAI.GPT3.Managers;
using OpenAI.GPT3.ObjectModels.RequestModels;
using Selmerel.DataContracts;
using Selmerel.DataContracts.AI;
using Xunit;

namespace Selmerel.AI.Tests;

public class RuleTests
{
    /// <summary>
    /// With 1000 input and 1000 output tokens, deepseek-chat should cost 0.00137, while an unlisted
    /// or null model leaves Cost null.
    /// </summary>
    [Theory]
    [InlineData("deepseek-chat", 0.00137)]
    [InlineData("unknown-model", null)]
    [InlineData(null, null)]
    public void Cost_IsPricedFromTheTable_NullForAModelNotInIt(string? model, double? cost)
    {
        var response = new LLMCompletionResponse { Model = model, InputTokens = 1000, OutputTokens = 1000 };

        response.CalculateAndSetCost();

        // Attribute arguments cannot be decimal, so the expected double is cast to decimal? before
        // comparing.
        Assert.Equal((decimal?)cost, response.Cost);
    }

    [Fact]
    public void ToQueryString_SetValuesOnly()
    {
        Assert.Equal("?limit=20&order=desc", new PaginationRequest { Limit = 20, Order = "desc" }.ToQueryString());
        Assert.Equal("?", new PaginationRequest().ToQueryString());
        Assert.Equal("", ((object)null!).ToQueryString());
    }

    [Fact]
    public async Task NonSuccessAnswer_ThrowsWithItsStatusCode()
    {
        var proxy = new OpenAiServiceStandardProxy(new HttpClient(new RecordingHandler("429")) { BaseAddress = new Uri("http://127.0.0.1:5080/v1/") });

        var error = await Assert.ThrowsAsync<HttpRequestException>(() => proxy.GetChatCompletionAsync([], new TestConnection(), default, new AiSdkOptions()));

        Assert.Equal(HttpStatusCode.TooManyRequests, error.StatusCode);
    }
}
