// Stand-in for the Sharpunits utility library: the machine's identity.
namespace Sharpunits.Utilities;

public static class Machine
{
    /// <summary>
    /// The operating system's id of this machine, or its name where there is none.
    /// </summary>
    public static string GetMachineId() =>
        System.IO.File.Exists("/etc/machine-id") ? System.IO.File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
}
