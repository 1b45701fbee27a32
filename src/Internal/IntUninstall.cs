/*
 * Removes an installation in this order: shortcuts, file associations, uninstall entry, folder,
 * and finally the store entry. Load takes the store's lock first and Save releases it, so nothing
 * is touched when the lock can't be had.
 */
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Internal;
/// <summary>
/// Removes an installation with everything it laid down.
/// </summary>
internal static class IntUninstall
{
    internal static bool UninstallProduct(Installation inst)
    {
        if (!IntConfig.Load()) return false;

        Windows.RemoveShortcuts(inst);
        Windows.RemoveFileExtensions(inst, true);
        RegUtil.RemoveUninstallEntry(inst.InstallationId);
        if (Sharpunits.IO.Directory.Exists(inst.Location))
            Sharpunits.IO.Directory.Delete(inst.Location);
        IntConfig.RemoveInstallation(inst.InstallationId);
        return IntConfig.Save();
    }
}
