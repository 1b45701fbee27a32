/*
 * Manages the installer's own installation as a product: it finds the installer and updater
 * executables, looks up the installer's entry in the saved configuration, and installs, updates or
 * uninstalls it through the web API. Install fetches the product, the current version on its
 * default channel and that channel, builds options and metadata, creates an installation record
 * and saves the configuration before running the install. CheckUpdate and Update first match an
 * installation by InstallerPath, so that path must lie inside the recorded install location. All
 * calls share the WebApi connection, and any non-success API result makes these methods return
 * false.
 */
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Collections.Concurrent;
using Installer.Client.Core.Utilities;
using Installer.Client.ApiClient;
using Installer.Models.Requests;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Internal;
internal static class IntClient
{
    #region Installer Stuff
    /// <summary>
    /// Identifies the installer in configuration entries and in every product, version and update
    /// request below.
    /// </summary>
    internal static readonly Guid InstallerProductId = new("49ba6c42-4911-4c00-ad73-a5070c6b0b7d");
    private const string InstallerVar = "OBLERO_INSTALLER_PATH";
    private const string UpdaterVar = "OBLERO_UPDATER_PATH";
    /// <summary>
    /// Reads the path from the process environment. When it is unset, the path is built under the
    /// root folder and written as a machine-level variable. Writing at machine level does not
    /// change this process's own environment, so later calls in the same process take this branch
    /// again.
    /// </summary>
    internal static string InstallerPath()
    {
        string? path = Environment.GetEnvironmentVariable(InstallerVar);
        if (path == null)
        {
            path = Sharpunits.IO.Path.Combine(FileSystem.ObleroRoot(), "Oblero Installer\\oblero-installer.exe");
            Environment.SetEnvironmentVariable(InstallerVar, path, EnvironmentVariableTarget.Machine);
        }
        return path;
    }

    internal static string CheckUpdatePath()
    {
        string? path = Environment.GetEnvironmentVariable(UpdaterVar);
        if (path == null)
        {
            path = Sharpunits.IO.Path.Combine(FileSystem.ObleroRoot(), "Oblero Installer\\oblero-updater.exe");
            Environment.SetEnvironmentVariable(UpdaterVar, path, EnvironmentVariableTarget.Machine);
        }
        return path;
    }

    /// <summary>
    /// Gives null when the configuration cannot be loaded, because GetInstallations returns null
    /// when the lock cannot be taken. Otherwise it gives the first entry for the installer, or null
    /// if there is none.
    /// </summary>
    internal static Installation? GetInstallation()
    {
        var installs = IntConfig.GetInstallations();
        if (installs == null)
            return null;

        return installs.FirstOrDefault(x => x.ProductId == InstallerProductId);
    }

    internal static bool IsInstalled()
    {
        var installs = IntConfig.GetInstallations();
        if (installs == null)
            return false;

        // Needs exactly one entry, so both zero entries and duplicate entries count as not
        // installed.
        return installs.Count(x => x.ProductId == InstallerProductId) == 1;
    }

    #region Install

    internal static async Task<bool> Install(IProgress<ProgressData> progress)
    {
        var conn = WebApi.GetConnection();

        var prodResult = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (prodResult.Code != ResultType.Success) return false;

        ProductResponse prod = prodResult.Value;
        // The default channel is required here: a product with no DefaultChannelId makes .Value
        // throw instead of returning false.
        var verResult = await ApiProduct.GetCurrent(InstallerProductId, prod.DefaultChannelId!.Value, conn);
        if (verResult.Code != ResultType.Success) return false;

        ProductVersionResponse vers = verResult.Value;

        var chanResult = await ApiChannel.GetChannel(prod.DefaultChannelId.Value, conn);
        if (chanResult.Code != ResultType.Success) return false;

        ChannelResponse chan = chanResult.Value;

        List<LocalShortcut> shrts = new();
        // Each shortcut from the version is wrapped with only Original set. The expanded path,
        // target and name are filled in later from it.
        vers.Shortcuts.ForEach(x => shrts.Add(new() { Original = x }));

        InstallationOptions options = new()
        {
            AutoCheck = true,
            AutoUpdate = false,
            PreDownload = false,
            ContextMenuItems = new List<LocalContextMenuItem>(),
            Extensions = new List<LocalFileExtension>(),
            Shortcuts = shrts,
        };

        MetaData meta = new(prod, vers, chan);
        // A null record ends the install before anything is saved or run.
        Installation? inst = IntInstall.Create(meta, options, true);
        if (inst == null) return false;

        // Passing false keeps the configuration lock after the write instead of releasing it.
        IntConfig.Save(false);

        return await IntInstall.ExecuteInstall(inst, meta, progress);
    }

    #endregion
    #region Update

    internal static async Task<bool> CheckUpdate(bool fromUpdater, bool scheduled)
    {
        var conn = WebApi.GetConnection();
        Installation? inst = IntConfig.MatchInstallation(InstallerPath(), InstallerProductId);
        if (inst == null) return false;

        var prodResult = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (prodResult.Code != ResultType.Success) return false;

        // Sends the installed channel and version so the server can decide whether a newer one
        // exists. NewVersion in the reply is the result.
        var updateResult = await ApiUpdate.CheckUpdate(new GetUpdateRequest()
        {
            ChannelId = inst.ChannelId,
            CurrentVersionId = inst.VersionId,
            FromUpdater = fromUpdater,
            MachineId = Sharpunits.Utilities.Machine.GetMachineId(),
            Scheduled = scheduled
        }, conn);
        if (updateResult.Code != ResultType.Success) return false;

        return updateResult.Value.NewVersion;
    }

    internal static async Task<bool> Update(IProgress<ProgressData> progress)
    {
        var conn = WebApi.GetConnection();
        Installation? inst = IntConfig.MatchInstallation(InstallerPath(), InstallerProductId);
        if(inst == null) return false;
        
        var res = await ApiProduct.GetProduct(InstallerProductId, conn);
        if (res.Code != ResultType.Success) return false;

        // The target is the current version on the installation's own channel, which can differ
        // from the product's default channel used by Install.
        var verResult = await ApiProduct.GetCurrent(InstallerProductId, inst.ChannelId, conn);
        if (verResult.Code != ResultType.Success) return false;
        ProductVersionResponse vers = verResult.Value;

        // Loads the version that is installed now, so the update gets both the old and the new
        // version data.
        verResult = await ApiVersion.GetVersion(inst.VersionId, conn);
        if (verResult.Code != ResultType.Success) return false;
        ProductVersionResponse curvers = verResult.Value;

        // The record points at the new version before the update runs. SetInstallation changes
        // only the in-memory configuration and returns false without adding anything if the record
        // has gone.
        inst.VersionId = vers.ProductVersionId;
        IntConfig.SetInstallation(inst);

        return await IntUpdate.ExecuteUpdate(inst, curvers, vers, progress);
    }
    #endregion
    #region Uninstall

    internal static async Task<bool> Uninstall()
    {
        var installs = IntConfig.GetInstallations();
        if (installs == null) return false;

        // Takes the first entry for the installer product, without matching by path as Update
        // does.
        Installation? inst = installs.FirstOrDefault(x => x.ProductId == InstallerProductId);
        if (inst == null) return false;

        return IntUninstall.UninstallProduct(inst);
    }
    #endregion
    #endregion
}
