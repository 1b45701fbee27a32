namespace Installer.Client.Core.Utilities;
/// <summary>
/// The product's folders under the machine's program files, the machine's program data and the
/// user's application data.
/// </summary>
internal static class FileSystem
{
    internal static string ObleroRoot() => Environment.ExpandEnvironmentVariables("%ProgramFiles%\\Oblero");

    internal static string ObleroData => Environment.ExpandEnvironmentVariables("%ProgramData%\\Oblero");

    internal static string UserData => Environment.ExpandEnvironmentVariables("%AppData%\\Oblero");
}
