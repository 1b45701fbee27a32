/*
 * Holds one shared API connection for all calls. GetConnection creates it on first use with the
 * default URL and no key, and SetConnection replaces it. Callers that already hold the old
 * connection keep using it.
 */
using Installer.Client.ApiClient;


namespace Installer.Client.Core.Utilities;
internal static class WebApi
{
    internal const string DefaultUrl = "https://updater.example/api";
    private static Connection? _connection;

    internal static Connection GetConnection()
    {
        if (_connection == null)
        {
            _connection = new()
            {
                Url = DefaultUrl
            };
        }
        return _connection;
    }
    internal static void SetConnection(string url, string apiKey = "")
    {
         _connection = new()
         {
             Url = url,
             ApiKey = apiKey
         };
    }
}
