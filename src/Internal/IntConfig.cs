/*
 * Keeps the configuration of installations and per-product defaults in one static in-memory
 * object, loaded from and written back to a JSON file in the data folder under a file lock. Load
 * takes the lock and keeps it. The read helpers load and then unlock when the caller does not
 * already own the lock, so a lock owner works on its own in-memory copy without rereading. Add,
 * Set, Remove and SetDefault change only memory, so Save must follow for a change to last. Save
 * writes through a backup copy and checks the result by reading it back.
 */
using System.Runtime.Versioning;
using Sharpunits.Serialization;
using System.Diagnostics.CodeAnalysis;
using Installer.Client.Core.Utilities;
using Installer.Models;


namespace Installer.Client.Core.Internal;
internal static class IntConfig
{
    private static readonly string _configFile = Sharpunits.IO.Path.Combine(FileSystem.ObleroData, "env.json");
    /// <summary>
    /// The backup sits next to the file under the same name with ".bck" added, for example
    /// env.json.bck.
    /// </summary>
    private static readonly string _backupFile = $"{_configFile}.bck";

    /// <summary>
    /// This object is shared by every caller and starts empty, so reads made before any load see no
    /// installations.
    /// </summary>
    internal static Configuration _loadedConfig = new();

    #region Semaphores

    internal static bool IsLocked()
    {
        return Semaphore.IsLocked(_configFile);
    }

    internal static bool Unlock()
    {
        return Semaphore.UnlockFile(_configFile);
    }

    internal static bool Lock()
    {
        return Semaphore.LockFile(_configFile);
    }

    /// <summary>
    /// Returns false when the lock cannot be taken. The lock is released only after a successful
    /// load.
    /// </summary>
    internal static bool LoadAndUnlock()
    {
        if (Load())
            Unlock();
        else
            return false;
        return true;
    }
    #endregion

    /// <summary>
    /// A missing file counts as success and leaves the current in-memory configuration unchanged.
    /// On return the lock is still held by the caller.
    /// </summary>
    internal static bool Load()
    {
        if (!Lock()) return false;
        if (Sharpunits.IO.File.Exists(_configFile))
        {
            Configuration? config = Json.Deserialize<Configuration>(Sharpunits.IO.File.ReadAllText(_configFile));
            if (config == null)
                throw new Exception("Configuration file is corrupted!");
            else
                _loadedConfig = config;

            return true;
        }
        else
            return true;
    }

    /// <summary>
    /// Returns false when another holder owns the lock. When nobody holds it, the write goes ahead
    /// without taking the lock.
    /// </summary>
    internal static bool Save(bool release = true)
    {
        Sharpunits.IO.Directory.Create(Sharpunits.IO.File.GetDirectory(_configFile));

        if (Semaphore.IsLocked(_configFile))
            if (!Semaphore.OwnsLock(_configFile))
                return false;
        // Any old backup is removed first, so the copy below starts from the file as it is now.
        if (Sharpunits.IO.File.Exists(_backupFile))
            Sharpunits.IO.File.Delete(_backupFile);
        if (Sharpunits.IO.File.Exists(_configFile))
            Sharpunits.IO.File.Copy(_configFile, _backupFile);

        string jsonString = Json.Serialize(_loadedConfig);

        Sharpunits.IO.File.WriteAllText(_configFile, jsonString);

        // The written text is read back and compared. On a match the backup is no longer needed.
        if (Sharpunits.IO.File.ReadAllText(_configFile) == jsonString)
        {
            Sharpunits.IO.File.Delete(_backupFile);
            if (release) 
                Unlock();

            return true;
        }
        // On a mismatch the previous file is put back from the backup, and false is returned.
        Sharpunits.IO.File.Delete(_configFile);
        Sharpunits.IO.File.Move(_backupFile, _configFile);

        if (release) Unlock();
        return false;
    }

    internal static void AddInstallation(Installation inst)
    {
        _loadedConfig.Installations.Add(inst);
    }

    /// <summary>
    /// Replaces a record by removing the entry with the same InstallationId and appending the new
    /// one, so the entry moves to the end of the list. It cannot add a record that is not already
    /// there.
    /// </summary>
    internal static bool SetInstallation(Installation inst)
    {
        if (!RemoveInstallation(inst.InstallationId))
            return false;
        AddInstallation(inst);
        return true;
    }

    internal static bool RemoveInstallation(Guid instId)
    {
        // When no entry matches, Find gives null and Remove returns false.
        return _loadedConfig.Installations.Remove(_loadedConfig.Installations.Find(x => x.InstallationId == instId));
    }

    internal static Installation? GetInstallation(Guid instId)
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;

        return _loadedConfig.Installations.Find(x => x.InstallationId == instId);
    }

    internal static List<Installation>? GetInstallations()
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;
        
        return _loadedConfig.Installations;
    }

    /// <summary>
    /// Takes the first entry of the product whose folder still exists and that contains the path,
    /// or equals it. For example, C:\Apps\X\bin\a.exe matches the location C:\Apps\X.
    /// </summary>
    internal static Installation? MatchInstallation(string path, Guid productId)
    {
        if (!Semaphore.OwnsLock(_configFile))
            if (!LoadAndUnlock())
                return null;

        return _loadedConfig.Installations.Find(x => 
            x.ProductId == productId &&
            Sharpunits.IO.Directory.Exists(x.Location) && 
            Sharpunits.IO.Path.EqualOrChild(path, x.Location)
        );
    }

    /// <summary>
    /// The lookup goes through GetInstallation, which may reload the file. A default whose entry
    /// has gone gives null.
    /// </summary>
    internal static Installation? GetDefault(Guid productId)
    {
        if (_loadedConfig.Defaults.TryGetValue(productId, out Guid instId))
        {
            return GetInstallation(instId);
        }
        return null;
    }

    internal static bool IsDefault(Installation inst)
    {
        return _loadedConfig.Defaults.ContainsKey(inst.ProductId) && _loadedConfig.Defaults[inst.ProductId] == inst.InstallationId;
    }

    /// <summary>
    /// Keeps one default per product, replacing any earlier default for that product.
    /// </summary>
    internal static void SetDefault(Installation inst)
    {
        if (_loadedConfig.Defaults.ContainsKey(inst.ProductId))
            _loadedConfig.Defaults[inst.ProductId] = inst.InstallationId;
        else
            _loadedConfig.Defaults.Add(inst.ProductId, inst.InstallationId);
    }
}
