/*
 * Applies an installation to Windows through shortcuts, file extension registration, a machine
 * environment variable and uninstall registration data. UpdateLocals drives this: it removes the
 * existing shortcuts and extensions, merges the version's definitions into the saved local ones,
 * expands their placeholders through Variables, and then creates them again. Extensions are
 * registered through RegUtil, with whether the installation is its product's default. Shortcuts
 * are written through the shell link COM object declared at the end.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Installer.Models;
using Installer.Models.Responses;
using Installer.Client.Core.Internal;
using Installer.Utilities;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Installer.Client.ApiClient;


namespace Installer.Client.Core.Utilities;
internal static partial class Windows
{
    #region Local Files

    /// <summary>
    /// Syncing runs only when the installation already has shortcuts or extensions, so an
    /// installation with empty lists gets none from the version. Local entries that no longer
    /// appear in the version are kept and created again.
    /// </summary>
    internal static void UpdateLocals(Installation inst, MetaData meta)
    {
        if (inst.Options.Shortcuts.Any())
        {
            // Removal runs before expansion because ExpandShortcut overwrites the paths. Removing
            // afterwards would target the new locations and leave the old links behind.
            RemoveShortcuts(inst);
            foreach (ShortcutResponse shortcut in meta.Version.Shortcuts)
            {
                // An entry is matched by the original path and target. A match takes the new
                // definition, and anything else is appended as a new entry.
                var match = inst.Options.Shortcuts.FirstOrDefault(x => x.Original.Path == shortcut.Path && x.Original.Target == shortcut.Target);
                if (match != null)
                {
                    match.Original = shortcut;
                }
                else
                {
                    match = new()
                    {
                        Original = shortcut
                    };
                    inst.Options.Shortcuts.Add(match);
                }
                ExpandShortcut(inst, meta, match);
            }

            CreateShortcuts(inst);
        }
        if (inst.Options.Extensions.Any())
        {
            RemoveFileExtensions(inst);

            foreach (FileExtensionResponse ext in meta.Version.FileExtensions)
            {
                var match = inst.Options.Extensions.FirstOrDefault(x => x.Original.Extension == ext.Extension && x.Original.Verb == ext.Verb);
                if (match != null)
                {
                    match.Original = ext;
                }
                else
                {
                    match = new()
                    {
                        Original = ext
                    };
                    inst.Options.Extensions.Add(match);
                }
                ExpandExtension(inst, meta, match);
            }
            // The default flag comes from the configuration, so only a product's default
            // installation registers as its default.
            CreateFileExtensions(inst, IntConfig.IsDefault(inst));
        }
        // Runs every time, even when there are no shortcuts or extensions.
        RegisterEnvironmentVariables(inst, meta);
    }

    internal static void RegisterEnvironmentVariables(Installation inst, MetaData meta)
    {
        // For example, product "Editor" on channel "Beta" gives "Editor-Beta" only when both
        // AppendNameToVersion and AllowSidebySide are set, and "Editor" otherwise. The value is
        // the install location.
        Environment.SetEnvironmentVariable(meta.Product.Name + (meta.Channel.AppendNameToVersion && meta.Product.AllowSidebySide ? $"-{meta.Channel.Name}" : ""), inst.Location, EnvironmentVariableTarget.Machine);
    }

    #endregion

    #region File Extensions

    /// <summary>
    /// IconPath becomes "" when it is missing, and Description falls back to the product name.
    /// Command and MenuText can stay null.
    /// </summary>
    internal static void ExpandExtension(Installation inst, MetaData meta, LocalFileExtension ext)
    {
        ext.Command = Variables.ExpandString(ext.Original.Command, inst, meta);
        ext.IconPath = Variables.ExpandString(ext.Original.IconPath, inst, meta) ?? "";
        ext.MenuText = Variables.ExpandString(ext.Original.MenuText, inst, meta);
        ext.Description = Variables.ExpandString(ext.Original.Description, inst, meta) ?? meta.Product.Name;
    }

    internal static void CreateFileExtensions(Installation inst, bool isDefault)
    {
        foreach (LocalFileExtension ext in inst.Options.Extensions)
        {
            RegUtil.RegisterExtension(inst, ext, isDefault);
        }
    }

    internal static void RemoveFileExtensions(Installation inst, bool complete = false)
    {
        foreach (LocalFileExtension ext in inst.Options.Extensions)
        {
            RegUtil.RemoveExtension(inst, ext, complete);
        }
    }

    #endregion

    #region Shortcuts

    /// <summary>
    /// Only non-null originals overwrite a field, so a field whose original is null keeps its
    /// earlier expanded value.
    /// </summary>
    internal static void ExpandShortcut(Installation inst, MetaData meta, LocalShortcut shrt)
    {
        if (shrt.Original.Path != null)
            shrt.Path = Variables.ExpandString(shrt.Original.Path, inst, meta);
        if (shrt.Original.Target != null)
            shrt.Target = Variables.ExpandString(shrt.Original.Target, inst, meta);
        if (shrt.Original.IconPath != null)
            shrt.IconPath = Variables.ExpandString(shrt.Original.IconPath, inst, meta);
        if (shrt.Original.Name != null)
            shrt.Name = Variables.ExpandString(shrt.Original.Name, inst, meta);
    }

    internal static void CreateShortcuts(Installation inst)
    {
        foreach (LocalShortcut shrt in inst.Options.Shortcuts)
        {
            CreateShortcut(shrt);
        }
    }

    internal static void RemoveShortcuts(Installation inst)
    {
        foreach (LocalShortcut shrt in inst.Options.Shortcuts)
        {
            RemoveShortcut(shrt);
        }
    }

    /// <summary>
    /// Does nothing without a path and a name. Only the description and target are set on the link.
    /// The folder is created first so that the save has somewhere to write.
    /// </summary>
    internal static void CreateShortcut(LocalShortcut shrt)
    {
        string? fPath = BuildShortcutPath(shrt);
        if (fPath == null) return;

        IShellLink link = (IShellLink)new ShellLink();

        link.SetDescription(shrt.Name);
        link.SetPath(shrt.Target);

        Sharpunits.IO.Directory.Create(shrt.Path);

        IPersistFile file = (IPersistFile)link;
        file.Save(fPath, false);
    }

    internal static void RemoveShortcut(LocalShortcut shrt)
    {
        string? fPath = BuildShortcutPath(shrt);
        if (fPath == null) return;

        if (Sharpunits.IO.File.Exists(fPath))
            Sharpunits.IO.File.Delete(fPath);
        // Removes the folder once its last link has gone, for example an emptied Start menu group.
        if (Sharpunits.IO.Directory.IsEmpty(shrt.Path))
            Sharpunits.IO.Directory.Delete(shrt.Path);
    }

    /// <summary>
    /// For example, a path of ...\Programs\Editor and the name Editor give
    /// ...\Programs\Editor\Editor.lnk.
    /// </summary>
    private static string? BuildShortcutPath(LocalShortcut shrt)
    {
        if (shrt.Path == null || shrt.Name == null) return null;
        return Sharpunits.IO.Path.Combine(shrt.Path, shrt.Name + ".lnk");
    }

    #endregion

    #region Registration

    /// <summary>
    /// The size in bytes is turned into kilobytes by integer division, for example 5,000,000 gives
    /// 4882. Convert.ToUInt32 throws if the result is negative or too large. Side-by-side products
    /// get the stable version string added to the display name. The uninstall command runs the
    /// quoted installer path with "uninstall" and the installation id.
    /// </summary>
    internal static WindowsRegistration BuildWinReg(Installation inst, MetaData meta, long size)
    {
        SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out VersionNumber? version);

        return new WindowsRegistration()
        {
            InstallationId = inst.InstallationId,
            DisplayIcon = Variables.ExpandString(meta.Version.IconPath, inst, meta) ?? meta.Version.IconPath,
            DisplayName = meta.Product.AllowSidebySide ? meta.Product.Name + " " + version?.ToStableString() : meta.Product.Name,
            DisplayVersion = meta.Version.ProductVersionNumber,
            EstimatedSize = Convert.ToUInt32(size / 1024),
            InstallDate = DateTime.Now,
            FullVersion = meta.Version.ProductVersionNumber,
            Version = version,
            InstallLocation = inst.Location,
            UninstallString = $"\"{IntClient.InstallerPath()}\" uninstall {inst.InstallationId}",
            Publisher = "Oblero Systems"
        };
    }

    #endregion

    #region Shell Link

    /// <summary>
    /// Methods are bound by their slot in the COM interface, so their order must match the shell's
    /// IShellLink layout. Reordering them or removing one would call the wrong method. Only
    /// SetDescription and SetPath are used here.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLink
    {
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
        void Resolve(IntPtr hwnd, int fFlags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }
    #endregion
}
