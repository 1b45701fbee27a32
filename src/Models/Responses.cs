/*
 * The update service's JSON answers as ApiRequest.Send reads them. A property the answer lacks
 * keeps the default written here, such as an empty string, an empty list or null.
 */
namespace Installer.Models.Responses;

internal class ProductResponse
{
    public Guid ProductId { get; set; }
    public string Name { get; set; } = "";
    public Guid? DefaultChannelId { get; set; }
    public bool AllowSidebySide { get; set; }
}

internal class ProductVersionResponse
{
    public Guid ProductVersionId { get; set; }
    public string ProductVersionNumber { get; set; } = "";
    public string? IconPath { get; set; }
    public List<ShortcutResponse> Shortcuts { get; set; } = new();
    public List<FileExtensionResponse> FileExtensions { get; set; } = new();
}

internal class ChannelResponse
{
    public Guid ChannelId { get; set; }
    public string Name { get; set; } = "";
    public bool AppendNameToVersion { get; set; }
}

internal class GetUpdateResponse
{
    public bool NewVersion { get; set; }
}

/// <summary>
/// A shortcut as the version's metadata gives it, with placeholders.
/// </summary>
internal class ShortcutResponse
{
    /// <summary>
    /// May hold placeholders such as {startmenu}; LocalShortcut holds the expanded form.
    /// </summary>
    public string? Path { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// A file association as the version's metadata gives it, with placeholders.
/// </summary>
internal class FileExtensionResponse
{
    /// <summary>
    /// RegUtil uses this unchanged as the key name under Software\Classes and as the tail of the
    /// installation's file type name.
    /// </summary>
    public string Extension { get; set; } = "";
    /// <summary>
    /// Names the shell verb key, and is the menu text whenever MenuText is null.
    /// </summary>
    public string Verb { get; set; } = "";
    public string? Command { get; set; }
    public string? IconPath { get; set; }
    public string? MenuText { get; set; }
    public string? Description { get; set; }
}
