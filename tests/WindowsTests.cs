/*
 * Tests Utilities.Windows against the test folder. UpdateLocals builds shortcuts and file
 * associations from the version metadata and the installation's chosen options. A second call
 * after the metadata changes replaces what the first laid down, and the Remove methods take it all
 * away again. BuildWinReg is checked for the uninstall entry of a side-by-side product.
 */
using Installer.Client.Core.Internal;
using Installer.Models;

namespace Installer.Client.Core.Tests;

public class WindowsTests
{
    public WindowsTests() => Setup.Reset();

    [Fact]
    public void UpdateLocalsLaysDownAndRemovesShortcutsAndAssociations()
    {
        MetaData meta = Setup.Meta();
        meta.Version.Shortcuts.Add(new() { Path = "{startmenu}", Name = "{prod_name}", Target = "{appdir}\\demo.exe" });
        meta.Version.FileExtensions.Add(new() { Extension = ".demo", Verb = "open", Command = "\"{appdir}\\demo.exe\" \"%1\"" });
        Installation inst = new() { InstallationId = Guid.NewGuid(), ProductId = meta.Product.ProductId, Location = "/apps/demo" };
        inst.Options.Shortcuts.Add(new() { Original = meta.Version.Shortcuts[0] });
        inst.Options.Extensions.Add(new() { Original = meta.Version.FileExtensions[0] });
        IntConfig.SetDefault(inst);

        Utilities.Windows.UpdateLocals(inst, meta);

        string folder = Path.Combine(Setup.Machine, "pd", "Microsoft", "Windows", "Start Menu", "Programs", "Demo");
        // The shortcut is read as text. The target keeps mixed separators because {appdir} is
        // "/apps/demo" and the template adds a backslash.
        Assert.Contains("/apps/demo\\demo.exe", File.ReadAllText(Path.Combine(folder, "Demo.lnk")));
        // The extension key's default value names the file-type key that holds the open command.
        string? type = Setup.RegValue("Software\\Classes\\.demo");
        Assert.Equal("\"/apps/demo\\demo.exe\" \"%1\"", Setup.RegValue($"Software\\Classes\\{type}\\shell\\open\\command"));

        meta.Version.Shortcuts[0] = new() { Path = "{startmenu}", Name = "Renamed", Target = "{appdir}\\demo.exe" };
        Utilities.Windows.UpdateLocals(inst, meta);
        Assert.True(File.Exists(Path.Combine(folder, "Renamed.lnk")));
        // Renaming the shortcut in the metadata makes the next update delete the old .lnk.
        Assert.False(File.Exists(Path.Combine(folder, "Demo.lnk")));

        Utilities.Windows.RemoveShortcuts(inst);
        // Once its shortcuts are gone, the start-menu folder itself is removed.
        Assert.False(Directory.Exists(folder));
        Utilities.Windows.RemoveFileExtensions(inst, true);
        Assert.Null(Setup.RegValue("Software\\Classes\\.demo"));
        // With true, the file-type key is removed as well as the extension key.
        Assert.False(Directory.Exists(Setup.RegKey($"Software\\Classes\\{type}")));
    }

    [Fact]
    public void UninstallEntryOfASideBySideProduct()
    {
        Installation inst = new() { InstallationId = Guid.NewGuid() };
        WindowsRegistration reg = Utilities.Windows.BuildWinReg(inst, Setup.Meta("3.1.4-rc.1", sideBySide: true), 4096);

        // Side by side, the display name carries the version, with "3.1.4-rc.1" shortened to
        // 3.1.4.
        Assert.Equal("Demo 3.1.4", reg.DisplayName);
        Assert.Equal($"\"{IntClient.InstallerPath()}\" uninstall {inst.InstallationId}", reg.UninstallString);
    }
}
