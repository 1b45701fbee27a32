using System.Collections.Concurrent;

namespace Installer.Client.Core.Utilities;
/// <summary>
/// Locks a file through a lock file beside it that the operating system holds open for the
/// process that took the lock, so other processes see it and it ends with that process.
/// </summary>
internal static class Semaphore
{
    private static readonly ConcurrentDictionary<string, FileStream> _held = new();

    internal static bool OwnsLock(string path)
    {
        return _held.ContainsKey(path);
    }

    internal static bool IsLocked(string path)
    {
        if (OwnsLock(path)) return true;
        if (!LockFile(path)) return true;
        UnlockFile(path);
        return false;
    }

    /// <summary>
    /// True when this process holds the lock afterwards, also when it held it already.
    /// </summary>
    internal static bool LockFile(string path)
    {
        if (OwnsLock(path)) return true;
        Sharpunits.IO.Directory.Create(Sharpunits.IO.File.GetDirectory(path));
        try
        {
            _held[path] = new FileStream($"{path}.lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    internal static bool UnlockFile(string path)
    {
        if (!_held.TryRemove(path, out FileStream? stream)) return false;
        stream.Dispose();
        return true;
    }
}
