/*
 * Shared fixture for the tests. When the module loads, the ProgramFiles, ProgramData, AppData and
 * OBLERO_REGISTRY_ROOT variables are pointed at a per-process temp folder, so code that resolves
 * those locations writes there. Reset empties the store and deletes that folder between tests.
 * Meta builds product, version and channel metadata, and RegKey and RegValue read back registry
 * values kept as files.
 */
using System.Runtime.CompilerServices;
using Installer.Client.Core.Internal;
using Installer.Models;

// The tests share process-wide state (the store, the environment): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Client.Core.Tests;

internal static class Setup
{
    /// <summary>
    /// The process id keeps simultaneous test runs on one machine from sharing a folder.
    /// </summary>
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), $"oblero-tests-{Environment.ProcessId}");
    // The machine's folders and the registry stand-in's.
    internal static readonly string Machine = Path.Combine(Root, "machine");

    /// <summary>
    /// This runs before any test code, so every path derived from these variables lands under
    /// Machine.
    /// </summary>
    [ModuleInitializer]
    internal static void PointTheMachineAtTheTestFolder()
    {
        Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Machine, "pf"));
        Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Machine, "pd"));
        Environment.SetEnvironmentVariable("AppData", Path.Combine(Machine, "ad"));
        Environment.SetEnvironmentVariable("OBLERO_REGISTRY_ROOT", Path.Combine(Machine, "reg"));
    }

    /// <summary>
    /// An empty store and nothing laid down.
    /// </summary>
    internal static void Reset()
    {
        // A lock left by an earlier test is released first, so the next test can load and save.
        IntConfig.Unlock();
        IntConfig._loadedConfig = new();
        if (Directory.Exists(Machine))
            Directory.Delete(Machine, true);
    }

    internal static MetaData Meta(string version = "1.2.3", bool append = false, bool sideBySide = false) => new(
        new() { ProductId = Guid.NewGuid(), Name = "Demo", AllowSidebySide = sideBySide },
        new() { ProductVersionId = Guid.NewGuid(), ProductVersionNumber = version },
        new() { ChannelId = Guid.NewGuid(), Name = "Beta", AppendNameToVersion = append });

    /// <summary>
    /// Backslashes become folder separators, so "Software\\Classes\\.demo" maps to
    /// reg/HKEY_LOCAL_MACHINE/Software/Classes/.demo.
    /// </summary>
    internal static string RegKey(string key) => Path.Combine(Machine, "reg", "HKEY_LOCAL_MACHINE", key.Replace('\\', '/'));

    internal static string? RegValue(string key, string name = "")
    {
        // Each value is a file named "@" plus the value name, so the default value "" is the file
        // "@".
        string file = Path.Combine(RegKey(key), "@" + name);
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }
}
