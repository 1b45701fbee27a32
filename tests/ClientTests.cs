using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Tests;

/// <summary>
/// The update service's stand-in, started on 127.0.0.1 with a data folder that Publish writes.
/// </summary>
public sealed class Service : IDisposable
{
    /// <summary>
    /// One channel id for the whole run; the catalog, the product's default channel and the
    /// readiness probe all use it.
    /// </summary>
    private static readonly Guid Channel = Guid.NewGuid();
    private readonly string _data = Path.Combine(Setup.Root, "data");
    private readonly Process _server;
    internal readonly string Url;

    public Service()
    {
        // Port 0 lets the operating system pick a free port. The listener is disposed before the
        // server starts, so the server can bind that port.
        using (TcpListener free = new(IPAddress.Loopback, 0))
        {
            free.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}";
        }
        // Published before the server starts, so catalog.json exists for the first request.
        Publish(true, "1.0.0");
        // UpdateServer.dll is taken from the test's output folder.
        _server = Process.Start("dotnet", [Path.Combine(AppContext.BaseDirectory, "UpdateServer.dll"), "--urls", Url, "--data", _data, "--Logging:LogLevel:Default=Warning"]);
        using HttpClient http = new();
        // Polls the channel until it answers with success or 30 seconds pass. A refused connection
        // faults the task, and ContinueWith turns that into false.
        SpinWait.SpinUntil(() => http.GetAsync($"{Url}/channels/{Channel}").ContinueWith(x => x.IsCompletedSuccessfully && x.Result.IsSuccessStatusCode).Result, 30000);
    }

    /// <summary>
    /// Example: "1.1.0" becomes "110", padded to 000000000110, which gives
    /// 00000000-0000-0000-0000-000000000110.
    /// </summary>
    internal static Guid VersionId(string number) => new($"00000000-0000-0000-0000-{number.Replace(".", "").PadLeft(12, '0')}");

    /// <summary>
    /// The catalog with the installer product or without it, and the given versions, each holding
    /// an oblero-installer.exe that reads its number.
    /// </summary>
    internal void Publish(bool withProduct, params string[] versions)
    {
        var product = new { productId = IntClient.InstallerProductId, name = "Oblero Installer", defaultChannelId = Channel };
        var catalog = new
        {
            products = withProduct ? new[] { product } : [],
            channels = new[] { new { channelId = Channel, productId = IntClient.InstallerProductId, name = "Stable", appendNameToVersion = false } },
            versions = versions.Select(x => new
            {
                productVersionId = VersionId(x),
                channelId = Channel,
                productVersionNumber = x,
                shortcuts = new[] { new { path = "{startmenu}", name = "{prod_name}{channel}", target = "{appdir}\\oblero-installer.exe" } }
            })
        };
        // Each version's folder is named by its id and holds an exe whose text is the version
        // number; tests read it back to tell which version was laid down.
        foreach (string version in versions)
        {
            Directory.CreateDirectory(Path.Combine(_data, VersionId(version).ToString()));
            File.WriteAllText(Path.Combine(_data, VersionId(version).ToString(), "oblero-installer.exe"), version);
        }
        File.WriteAllText(Path.Combine(_data, "catalog.json"), JsonSerializer.Serialize(catalog));
    }

    /// <summary>
    /// Kills the server when the fixture is disposed.
    /// </summary>
    public void Dispose() => _server.Kill();
}

public class ClientTests : IClassFixture<Service>
{
    private static readonly string Folder = Path.Combine(Setup.Machine, "pf", "Oblero", "Oblero Installer");
    private static readonly string Shortcut = Path.Combine(Setup.Machine, "pd", "Microsoft", "Windows", "Start Menu", "Programs", "Oblero Installer", "Oblero Installer.lnk");
    /// <summary>
    /// Has no handler, so progress reports go nowhere.
    /// </summary>
    private static readonly Progress<ProgressData> Progress = new();
    private readonly Service _service;

    public ClientTests(Service service)
    {
        Setup.Reset();
        _service = service;
        // Republishing undoes a previous test's extra version or missing product, since the
        // Service instance is shared.
        _service.Publish(true, "1.0.0");
        WebApi.SetConnection(service.Url);
    }

    /// <summary>
    /// The same path RegUtil writes the uninstall entry to.
    /// </summary>
    private static string UninstallKey(Installation inst) => $"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{inst.InstallationId}";

    [Fact]
    public async Task InstallLaysTheInstallerDown()
    {
        Assert.True(await IntClient.Install(Progress));

        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(Folder, "oblero-installer.exe")));
        Assert.True(File.Exists(Shortcut));
        // Replaces the cached store before the installation is read back.
        IntConfig._loadedConfig = new();
        Installation inst = IntClient.GetInstallation()!;
        Assert.True(IntClient.IsInstalled());
        Assert.True(IntConfig.IsDefault(inst));
        Assert.Equal(Service.VersionId("1.0.0"), inst.VersionId);
        Assert.Equal($"\"{IntClient.InstallerPath()}\" uninstall {inst.InstallationId}", Setup.RegValue(UninstallKey(inst), "UninstallString"));
        // The lock taken for the install must be released once it ends.
        Assert.False(IntConfig.IsLocked());
    }

    [Fact]
    public async Task CheckFindsANewerVersion()
    {
        Assert.True(await IntClient.Install(Progress));
        // With only 1.0.0 published, the installed version is the channel's current one.
        Assert.False(await IntClient.CheckUpdate(false, false));

        // 1.1.0 becomes the channel's highest version number, so the check now reports a new
        // version.
        _service.Publish(true, "1.0.0", "1.1.0");
        Assert.True(await IntClient.CheckUpdate(false, true));
    }

    [Fact]
    public async Task UpdateLaysTheNewVersionDown()
    {
        Assert.True(await IntClient.Install(Progress));
        _service.Publish(true, "1.0.0", "1.1.0");

        Assert.True(await IntClient.Update(Progress));
        Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(Folder, "oblero-installer.exe")));
        IntConfig._loadedConfig = new();
        Assert.Equal(Service.VersionId("1.1.0"), IntClient.GetInstallation()!.VersionId);
        Assert.True(File.Exists(Shortcut));
    }

    [Fact]
    public async Task UninstallRemovesEverything()
    {
        Assert.True(await IntClient.Install(Progress));
        Installation inst = IntClient.GetInstallation()!;

        Assert.True(await IntClient.Uninstall());
        Assert.False(Directory.Exists(Folder));
        Assert.False(File.Exists(Shortcut));
        Assert.False(Directory.Exists(Setup.RegKey(UninstallKey(inst))));
        Assert.False(IntClient.IsInstalled());
    }

    [Fact]
    public async Task InstallFailsWithoutTheProduct()
    {
        // Without the product, products/{id} answers 404, so Install fails.
        _service.Publish(false, "1.0.0");

        Assert.False(await IntClient.Install(Progress));
        Assert.False(IntClient.IsInstalled());
    }
}
