namespace Installer.Client.ApiClient;
/// <summary>
/// Where the update service is, and the key sent with each call when one is set.
/// </summary>
internal class Connection
{
    public string Url { get; set; } = "";
    public string ApiKey { get; set; } = "";
}

internal enum ResultType
{
    Success,
    Failed
}

/// <summary>
/// The answer to one call; Value is set only when Code is Success.
/// </summary>
internal class Result<T>
{
    public ResultType Code { get; init; }
    public T Value { get; init; } = default!;
}
