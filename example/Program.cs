// The caller's part: takes the service URL and a verb, calls the matching IntClient job and prints
// the progress and the result.
using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;

if (args.Length != 2)
{
    Console.WriteLine("usage: Example <service url> install|check|update|uninstall|status");
    return 2;
}
WebApi.SetConnection(args[0]);
Printer progress = new();
object result = args[1] switch
{
    "install" => await IntClient.Install(progress),
    "check" => await IntClient.CheckUpdate(false, false),
    "update" => await IntClient.Update(progress),
    "uninstall" => await IntClient.Uninstall(),
    "status" => $"installed {IntClient.IsInstalled()}, version {IntClient.GetInstallation()?.VersionId}, at {IntClient.InstallerPath()}",
    _ => $"unknown verb {args[1]}"
};
Console.WriteLine($"{args[1]}: {result}");
return 0;

class Printer : IProgress<ProgressData>
{
    public void Report(ProgressData value) => Console.WriteLine($"  {value.Step} {value.Percent}%");
}
