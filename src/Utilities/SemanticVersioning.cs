using System.Text.RegularExpressions;

namespace Installer.Utilities;
/// <summary>
/// Reads version numbers of the form major.minor.patch, with an optional -pre-release and
/// +build part.
/// </summary>
internal static class SemanticVersioning
{
    private static readonly Regex _pattern = new(@"^(\d+)\.(\d+)\.(\d+)(?:-[0-9A-Za-z.-]+)?(?:\+[0-9A-Za-z.-]+)?$");

    internal static bool TryParse(string? text, out VersionNumber? version)
    {
        Match match = _pattern.Match(text ?? "");
        version = match.Success
            ? new(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value))
            : null;
        return match.Success;
    }
}

internal record VersionNumber(int Major, int Minor, int Patch)
{
    /// <summary>
    /// The number without its pre-release part.
    /// </summary>
    internal string ToStableString() => $"{Major}.{Minor}.{Patch}";
}
