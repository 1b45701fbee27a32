namespace Installer.Models;
/// <summary>
/// The contents of env.json: the installations and each product's default installation.
/// </summary>
internal class Configuration
{
    public List<Installation> Installations { get; set; } = new();
    public Dictionary<Guid, Guid> Defaults { get; set; } = new();
}
