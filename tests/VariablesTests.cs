/*
 * Tests the token expansion in Variables.ExpandString, with and without an installation. It covers
 * the version tokens, tokens left unchanged, the start-menu path and the channel suffix.
 */
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Tests;

public class VariablesTests
{
    [Fact]
    public void ExpandsWithAndWithoutAnInstallation()
    {
        MetaData meta = Setup.Meta("2.5.1-beta");
        Installation inst = new() { Location = "/apps/demo" };

        // "2.5.1-beta" gives the full string, 2.5.1 and 2. An unknown token is left as written.
        Assert.Equal("/apps/demo/2.5.1-beta/2.5.1/2/{unknown}", Variables.ExpandString("{appdir}/{vers_number}/{vers_short_number}/{vers_major}/{unknown}", inst, meta));
        // Without an installation, {appdir} has no value and stays literal.
        Assert.Equal("{appdir}/Demo", Variables.ExpandString("{appdir}/{prod_name}", meta));
        // The start-menu path is built on the ProgramData folder and joined with backslashes on
        // any OS.
        Assert.Equal(Path.Combine(Setup.Machine, "pd") + "\\Microsoft\\Windows\\Start Menu\\Programs\\Demo", Variables.ExpandString("{startmenu}", meta));
    }

    [Fact]
    public void ChannelIsAppendedOnlyWhenItSaysSo()
    {
        Assert.Equal("Demo (Beta)", Variables.ExpandString("{prod_name}{channel}", Setup.Meta(append: true)));
        Assert.Equal("Demo", Variables.ExpandString("{prod_name}{channel}", Setup.Meta()));
    }

    [Fact]
    public void VersionTokensOfAnUnparsableVersionAreEmpty()
    {
        // "v1" does not parse as a version, so the short and major tokens expand to nothing.
        Assert.Equal("v1 [] []", Variables.ExpandString("{vers_number} [{vers_short_number}] [{vers_major}]", Setup.Meta("v1")));
    }
}
