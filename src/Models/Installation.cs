using Installer.Models.Responses;

namespace Installer.Models;
/// <summary>
/// One installed product as kept in env.json.
/// </summary>
internal class Installation
{
    public Guid InstallationId { get; set; }
    public Guid ProductId { get; set; }
    public Guid ChannelId { get; set; }
    public Guid VersionId { get; set; }
    public string Location { get; set; } = "";
    public InstallationOptions Options { get; set; } = new();
}

internal class InstallationOptions
{
    public bool AutoCheck { get; set; }
    public bool AutoUpdate { get; set; }
    public bool PreDownload { get; set; }
    public List<LocalContextMenuItem> ContextMenuItems { get; set; } = new();
    public List<LocalFileExtension> Extensions { get; set; } = new();
    public List<LocalShortcut> Shortcuts { get; set; } = new();
}

/// <summary>
/// A shortcut from the version's metadata with its placeholders expanded for this installation.
/// </summary>
internal class LocalShortcut
{
    public ShortcutResponse Original { get; set; } = new();
    public string? Path { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// A file association from the version's metadata with its placeholders expanded for this
/// installation.
/// </summary>
internal class LocalFileExtension
{
    public FileExtensionResponse Original { get; set; } = new();
    public string? Command { get; set; }
    public string IconPath { get; set; } = "";
    public string? MenuText { get; set; }
    public string? Description { get; set; }
}

internal class LocalContextMenuItem
{
}
