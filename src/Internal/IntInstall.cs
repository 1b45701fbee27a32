using System.IO.Compression;
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Internal;
/// <summary>
/// Creates an installation in the store and lays its version's files, shortcuts, associations and
/// uninstall entry down.
/// </summary>
internal static class IntInstall
{
    /// <summary>
    /// Takes the store's lock and adds the new installation, which the caller saves; null when the
    /// store can't be locked.
    /// </summary>
    internal static Installation? Create(MetaData meta, InstallationOptions options, bool setDefault)
    {
        if (!IntConfig.Load()) return null;

        Installation inst = new()
        {
            InstallationId = Guid.NewGuid(),
            ProductId = meta.Product.ProductId,
            ChannelId = meta.Channel.ChannelId,
            VersionId = meta.Version.ProductVersionId,
            Location = Variables.ExpandString("{arkeysdir}\\{prod_name}{channel}", meta)!,
            Options = options
        };
        IntConfig.AddInstallation(inst);
        if (setDefault)
            IntConfig.SetDefault(inst);
        return inst;
    }

    /// <summary>
    /// Runs under the lock that Create took, and saves and releases it at the end; on failure the
    /// entry is taken out again.
    /// </summary>
    internal static async Task<bool> ExecuteInstall(Installation inst, MetaData meta, IProgress<ProgressData> progress)
    {
        if (await LayDown(inst, meta, progress))
            return IntConfig.Save();
        IntConfig.RemoveInstallation(inst.InstallationId);
        IntConfig.Save();
        return false;
    }

    /// <summary>
    /// Replaces the installation folder's files with the version's, then its shortcuts,
    /// associations and uninstall entry; false when the files can't be downloaded.
    /// </summary>
    internal static async Task<bool> LayDown(Installation inst, MetaData meta, IProgress<ProgressData> progress)
    {
        progress.Report(new("download", 0));
        var files = await ApiVersion.DownloadFiles(meta.Version.ProductVersionId, WebApi.GetConnection());
        if (files.Code != ResultType.Success) return false;

        progress.Report(new("unpack", 50));
        if (Sharpunits.IO.Directory.Exists(inst.Location))
            Sharpunits.IO.Directory.Delete(inst.Location);
        using ZipArchive zip = new(new MemoryStream(files.Value));
        // Combine gives the stored location in this platform's form.
        zip.ExtractToDirectory(Sharpunits.IO.Path.Combine(inst.Location, ""));

        Windows.UpdateLocals(inst, meta);
        RegUtil.WriteUninstallEntry(Windows.BuildWinReg(inst, meta, zip.Entries.Sum(x => x.Length)));
        progress.Report(new("done", 100));
        return true;
    }
}
