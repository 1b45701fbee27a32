using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Internal;
/// <summary>
/// Moves an installation from the version it has to another one.
/// </summary>
internal static class IntUpdate
{
    /// <summary>
    /// The store is saved, under its lock, only when the files, the locals and the uninstall entry
    /// are all in place.
    /// </summary>
    internal static async Task<bool> ExecuteUpdate(Installation inst, ProductVersionResponse installed, ProductVersionResponse target, IProgress<ProgressData> progress)
    {
        if (installed.ProductVersionId == target.ProductVersionId) return true;

        var conn = WebApi.GetConnection();
        var prodResult = await ApiProduct.GetProduct(inst.ProductId, conn);
        if (prodResult.Code != ResultType.Success) return false;
        var chanResult = await ApiChannel.GetChannel(inst.ChannelId, conn);
        if (chanResult.Code != ResultType.Success) return false;

        if (!await IntInstall.LayDown(inst, new(prodResult.Value, target, chanResult.Value), progress)) return false;

        // Reloads under the lock so entries other processes saved meanwhile are kept.
        if (!IntConfig.Load()) return false;
        IntConfig.SetInstallation(inst);
        return IntConfig.Save();
    }
}
