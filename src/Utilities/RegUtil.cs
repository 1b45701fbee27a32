using Microsoft.Win32;
using Installer.Models;

namespace Installer.Client.Core.Utilities;
/// <summary>
/// Writes file associations and uninstall entries to the machine's registry.
/// </summary>
internal static class RegUtil
{
    private const string Classes = "Software\\Classes";
    private const string Uninstall = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

    // One file type for each installation and extension, so side-by-side installs keep their own.
    private static string FileType(Installation inst, LocalFileExtension ext) => $"Oblero.{inst.InstallationId:N}{ext.Original.Extension}";

    /// <summary>
    /// The extension points at the installation's file type as its default only when isDefault;
    /// otherwise the file type is listed as a possible handler.
    /// </summary>
    internal static void RegisterExtension(Installation inst, LocalFileExtension ext, bool isDefault)
    {
        string type = FileType(inst, ext);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey($"{Classes}\\{type}"))
        {
            key.SetValue("", ext.Description ?? "");
            using RegistryKey icon = key.CreateSubKey("DefaultIcon");
            icon.SetValue("", ext.IconPath);
            using RegistryKey verb = key.CreateSubKey($"shell\\{ext.Original.Verb}");
            verb.SetValue("", ext.MenuText ?? ext.Original.Verb);
            using RegistryKey command = verb.CreateSubKey("command");
            command.SetValue("", ext.Command ?? "");
        }
        using RegistryKey extKey = Registry.LocalMachine.CreateSubKey($"{Classes}\\{ext.Original.Extension}");
        if (isDefault)
            extKey.SetValue("", type);
        else
        {
            using RegistryKey handlers = extKey.CreateSubKey("OpenWithProgids");
            handlers.SetValue(type, "");
        }
    }

    /// <summary>
    /// Removes the verb; complete also removes the file type and the extension's references to it.
    /// </summary>
    internal static void RemoveExtension(Installation inst, LocalFileExtension ext, bool complete)
    {
        string type = FileType(inst, ext);
        Registry.LocalMachine.DeleteSubKeyTree($"{Classes}\\{type}\\shell\\{ext.Original.Verb}", false);
        if (!complete) return;

        Registry.LocalMachine.DeleteSubKeyTree($"{Classes}\\{type}", false);
        using RegistryKey? extKey = Registry.LocalMachine.OpenSubKey($"{Classes}\\{ext.Original.Extension}", true);
        if (extKey == null) return;
        if (extKey.GetValue("") as string == type)
            extKey.DeleteValue("", false);
        using RegistryKey? handlers = extKey.OpenSubKey("OpenWithProgids", true);
        handlers?.DeleteValue(type, false);
    }

    internal static void WriteUninstallEntry(WindowsRegistration reg)
    {
        using RegistryKey key = Registry.LocalMachine.CreateSubKey($"{Uninstall}\\{reg.InstallationId}");
        key.SetValue("DisplayIcon", reg.DisplayIcon ?? "");
        key.SetValue("DisplayName", reg.DisplayName);
        key.SetValue("DisplayVersion", reg.DisplayVersion);
        key.SetValue("EstimatedSize", (int)reg.EstimatedSize);
        key.SetValue("InstallDate", reg.InstallDate.ToString("yyyyMMdd"));
        key.SetValue("FullVersion", reg.FullVersion);
        if (reg.Version != null)
            key.SetValue("VersionMajor", reg.Version.Major);
        key.SetValue("InstallLocation", reg.InstallLocation);
        key.SetValue("UninstallString", reg.UninstallString);
        key.SetValue("Publisher", reg.Publisher);
    }

    internal static void RemoveUninstallEntry(Guid installationId)
    {
        Registry.LocalMachine.DeleteSubKeyTree($"{Uninstall}\\{installationId}", false);
    }
}
