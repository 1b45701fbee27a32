/*
 * Sends every call to the update service through ApiRequest.Send, which builds the URL from the
 * connection, adds the key header and turns the answer into a Result. The small classes below each
 * tie one endpoint to its answer type. A failed status or a network error gives Code Failed and no
 * Value, so callers check Code before reading Value.
 */
using System.Net.Http.Json;
using Installer.Models.Requests;
using Installer.Models.Responses;

namespace Installer.Client.ApiClient;
/// <summary>
/// Sends one call to the update service: a GET, or a POST of the body as JSON.
/// </summary>
internal static class ApiRequest
{
    /// <summary>
    /// One client shared by all calls; each request carries its own URL and headers, so nothing is
    /// set on the client itself.
    /// </summary>
    private static readonly HttpClient _http = new();

    internal static async Task<Result<T>> Send<T>(Connection conn, string path, object? body = null)
    {
        using HttpRequestMessage request = new(body == null ? HttpMethod.Get : HttpMethod.Post, $"{conn.Url.TrimEnd('/')}/{path}");
        // An empty key sends no header at all.
        if (!string.IsNullOrEmpty(conn.ApiKey))
            request.Headers.Add("X-Api-Key", conn.ApiKey);
        if (body != null)
            request.Content = JsonContent.Create(body);
        try
        {
            using HttpResponseMessage response = await _http.SendAsync(request);
            // Any non-2xx status is Failed, and its body is not read.
            if (!response.IsSuccessStatusCode)
                return new() { Code = ResultType.Failed };
            // A version's files come as a zip, every other answer as JSON.
            object? value = typeof(T) == typeof(byte[])
                ? await response.Content.ReadAsByteArrayAsync()
                : await response.Content.ReadFromJsonAsync<T>();
            return new() { Code = ResultType.Success, Value = (T)value! };
        }
        catch (HttpRequestException)
        {
            // Connection errors give the same Failed result as a bad status, so callers see one
            // kind of failure.
            return new() { Code = ResultType.Failed };
        }
    }
}

internal static class ApiProduct
{
    internal static Task<Result<ProductResponse>> GetProduct(Guid productId, Connection conn) =>
        ApiRequest.Send<ProductResponse>(conn, $"products/{productId}");

    /// <summary>
    /// The channel's current version of the product.
    /// </summary>
    internal static Task<Result<ProductVersionResponse>> GetCurrent(Guid productId, Guid channelId, Connection conn) =>
        ApiRequest.Send<ProductVersionResponse>(conn, $"products/{productId}/channels/{channelId}/current");
}

internal static class ApiChannel
{
    internal static Task<Result<ChannelResponse>> GetChannel(Guid channelId, Connection conn) =>
        ApiRequest.Send<ChannelResponse>(conn, $"channels/{channelId}");
}

internal static class ApiVersion
{
    internal static Task<Result<ProductVersionResponse>> GetVersion(Guid versionId, Connection conn) =>
        ApiRequest.Send<ProductVersionResponse>(conn, $"versions/{versionId}");

    /// <summary>
    /// The version's files as a zip.
    /// </summary>
    internal static Task<Result<byte[]>> DownloadFiles(Guid versionId, Connection conn) =>
        ApiRequest.Send<byte[]>(conn, $"versions/{versionId}/files");
}

internal static class ApiUpdate
{
    /// <summary>
    /// Passing the request as body makes this a POST with a JSON body.
    /// </summary>
    internal static Task<Result<GetUpdateResponse>> CheckUpdate(GetUpdateRequest request, Connection conn) =>
        ApiRequest.Send<GetUpdateResponse>(conn, "updates/check", request);
}
