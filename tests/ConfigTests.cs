/*
 * Tests IntConfig, the store of installations and per-product defaults kept in env.json under the
 * ProgramData folder. Each test starts from Setup.Reset, with an empty in-memory store and no
 * file. The tests add entries, save, clear the in-memory copy and read back through the getters.
 * They also cover a lock on env.json.lock held by another process, a file that does not parse, and
 * ids that are absent.
 */
using System.Diagnostics;
using Installer.Client.Core.Internal;
using Installer.Models;

namespace Installer.Client.Core.Tests;

public class ConfigTests
{
    private static readonly string ConfigFile = Path.Combine(Setup.Machine, "pd", "Oblero", "env.json");

    public ConfigTests() => Setup.Reset();

    private static Installation Add()
    {
        Installation inst = new() { InstallationId = Guid.NewGuid(), ProductId = Guid.NewGuid(), Location = "apps\\demo" };
        IntConfig.AddInstallation(inst);
        return inst;
    }

    [Fact]
    public void SavedStoreLoadsBackInAFreshLoad()
    {
        Installation inst = Add();
        IntConfig.SetDefault(inst);
        Assert.True(IntConfig.Save());
        // The getters below can only return the saved entries by reading env.json back from disk.
        IntConfig._loadedConfig = new();

        Installation? loaded = IntConfig.GetInstallation(inst.InstallationId);
        Assert.Equal("apps\\demo", loaded?.Location);
        Assert.Equal(inst.InstallationId, IntConfig.GetDefault(inst.ProductId)?.InstallationId);
        Assert.False(IntConfig.IsLocked());
    }

    [Fact]
    public void LockOfAnotherProcessRefusesSaveAndLoad()
    {
        Add();
        Assert.True(IntConfig.Save());
        using Process holder = Process.Start("flock", [ConfigFile + ".lock", "sleep", "30"]);
        try
        {
            // flock starts asynchronously, so this polls for up to 5 seconds until the lock is
            // seen.
            Assert.True(SpinWait.SpinUntil(IntConfig.IsLocked, 5000));
            Assert.False(IntConfig.Save());
            // While another process holds the lock, loading yields null rather than throwing.
            Assert.Null(IntConfig.GetInstallations());
        }
        finally
        {
            // Killing the whole tree also ends the sleep child, which releases the lock before the
            // next test.
            holder.Kill(true);
        }
    }

    [Fact]
    public void CorruptFileThrows()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
        File.WriteAllText(ConfigFile, "{ not json");
        // Assert.Throws matches the exact type, so the parse failure must come out as a plain
        // Exception.
        Assert.Equal("Configuration file is corrupted!", Assert.Throws<Exception>(() => IntConfig.Load()).Message);
    }

    [Fact]
    public void EntriesThatAreGone()
    {
        // An id that is not in the store is rejected, and nothing is added.
        Assert.False(IntConfig.SetInstallation(new() { InstallationId = Guid.NewGuid() }));
        Assert.Empty(IntConfig._loadedConfig.Installations);

        Installation inst = Add();
        IntConfig.SetDefault(inst);
        IntConfig.RemoveInstallation(inst.InstallationId);
        // Removing an installation also clears it as its product's default.
        Assert.Null(IntConfig.GetDefault(inst.ProductId));
    }
}
