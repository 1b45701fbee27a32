// Stand-in for the Windows registry (Microsoft.Win32.Registry and RegistryKey), which .NET has only
// on Windows; compiled into the library off Windows, with only the members RegUtil calls. A key is
// a folder and a value a file "@name" in it (the default value "@"), under the folder that the
// variable OBLERO_REGISTRY_ROOT names, so separate runs see the same keys.
namespace Microsoft.Win32;

internal static class Registry
{
    private static string Root => Environment.GetEnvironmentVariable("OBLERO_REGISTRY_ROOT") ?? Path.Combine(Path.GetTempPath(), "oblero-registry");

    internal static RegistryKey LocalMachine => new(Path.Combine(Root, "HKEY_LOCAL_MACHINE"));
}

internal sealed class RegistryKey(string folder) : IDisposable
{
    private string Key(string name) => Path.Combine(folder, name.Replace('\\', '/'));
    private string Value(string? name) => Path.Combine(folder, "@" + name);

    internal RegistryKey CreateSubKey(string name)
    {
        Directory.CreateDirectory(Key(name));
        return new(Key(name));
    }

    internal RegistryKey? OpenSubKey(string name, bool writable) => Directory.Exists(Key(name)) ? new(Key(name)) : null;

    internal void DeleteSubKeyTree(string name, bool throwOnMissingSubKey)
    {
        if (Directory.Exists(Key(name)))
            Directory.Delete(Key(name), true);
        else if (throwOnMissingSubKey)
            throw new ArgumentException($"No key {name}");
    }

    internal void SetValue(string? name, object value) => File.WriteAllText(Value(name), value.ToString());

    internal object? GetValue(string? name) => File.Exists(Value(name)) ? File.ReadAllText(Value(name)) : null;

    internal void DeleteValue(string name, bool throwOnMissingValue)
    {
        if (File.Exists(Value(name)))
            File.Delete(Value(name));
        else if (throwOnMissingValue)
            throw new ArgumentException($"No value {name}");
    }

    public void Dispose()
    {
    }
}
