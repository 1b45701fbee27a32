// Stand-in for the shell's link object (CLSID 00021401-0000-0000-C000-000000000046), which only
// Windows has; compiled into the library off Windows. Save writes a small text file holding the
// target and the description at the given path; the members nothing calls are not supported.
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Installer.Client.Core.Utilities;
internal static partial class Windows
{
    internal class ShellLink : IShellLink, IPersistFile
    {
        private static Exception Unsupported => new NotSupportedException();
        private string _target = "", _description = "";

        public void SetDescription(string pszName) => _description = pszName;
        public void SetPath(string pszFile) => _target = pszFile;
        /// <summary>
        /// Writes a plain text file of target and description and ignores fRemember. The shell's
        /// link object instead writes a binary shell link file, and with a null name saves to its
        /// current file.
        /// </summary>
        public void Save(string? pszFileName, bool fRemember) => File.WriteAllText(pszFileName!, $"target={_target}\ndescription={_description}\n");

        public void GetPath(StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags) => throw Unsupported;
        public void GetIDList(out IntPtr ppidl) => throw Unsupported;
        public void SetIDList(IntPtr pidl) => throw Unsupported;
        public void GetDescription(StringBuilder pszName, int cchMaxName) => throw Unsupported;
        public void GetWorkingDirectory(StringBuilder pszDir, int cchMaxPath) => throw Unsupported;
        public void SetWorkingDirectory(string pszDir) => throw Unsupported;
        public void GetArguments(StringBuilder pszArgs, int cchMaxPath) => throw Unsupported;
        public void SetArguments(string pszArgs) => throw Unsupported;
        public void GetHotkey(out short pwHotkey) => throw Unsupported;
        public void SetHotkey(short wHotkey) => throw Unsupported;
        public void GetShowCmd(out int piShowCmd) => throw Unsupported;
        public void SetShowCmd(int iShowCmd) => throw Unsupported;
        public void GetIconLocation(StringBuilder pszIconPath, int cchIconPath, out int piIcon) => throw Unsupported;
        public void SetIconLocation(string pszIconPath, int iIcon) => throw Unsupported;
        public void SetRelativePath(string pszPathRel, int dwReserved) => throw Unsupported;
        public void Resolve(IntPtr hwnd, int fFlags) => throw Unsupported;
        public void GetClassID(out Guid pClassID) => throw Unsupported;
        public int IsDirty() => throw Unsupported;
        public void Load(string pszFileName, int dwMode) => throw Unsupported;
        public void SaveCompleted(string pszFileName) => throw Unsupported;
        public void GetCurFile(out string ppszFileName) => throw Unsupported;
    }
}
