// Stand-in for the Sharpunits utility library, which no registry serves: only the members the
// client calls. The client writes paths with backslashes; each member turns them into this
// platform's separator.
namespace Sharpunits.IO;

public static class Path
{
    internal static string Local(string path) => path.Replace('\\', System.IO.Path.DirectorySeparatorChar);

    public static string Combine(string path1, string path2) => System.IO.Path.Combine(Local(path1), Local(path2));

    /// <summary>
    /// True when path is parent itself or lies inside it.
    /// </summary>
    public static bool EqualOrChild(string path, string parent)
    {
        char sep = System.IO.Path.DirectorySeparatorChar;
        string full = System.IO.Path.GetFullPath(Local(path)).TrimEnd(sep);
        string dir = System.IO.Path.GetFullPath(Local(parent)).TrimEnd(sep);
        return full == dir || full.StartsWith(dir + sep);
    }
}

public static class File
{
    public static bool Exists(string path) => System.IO.File.Exists(Path.Local(path));
    public static string ReadAllText(string path) => System.IO.File.ReadAllText(Path.Local(path));
    public static void WriteAllText(string path, string text) => System.IO.File.WriteAllText(Path.Local(path), text);
    public static void Copy(string source, string dest) => System.IO.File.Copy(Path.Local(source), Path.Local(dest));
    public static void Move(string source, string dest) => System.IO.File.Move(Path.Local(source), Path.Local(dest));
    public static void Delete(string path) => System.IO.File.Delete(Path.Local(path));
    public static string GetDirectory(string path) => System.IO.Path.GetDirectoryName(Path.Local(path))!;
}

public static class Directory
{
    public static void Create(string path) => System.IO.Directory.CreateDirectory(Path.Local(path));
    public static bool Exists(string path) => System.IO.Directory.Exists(Path.Local(path));
    /// <summary>
    /// False for a folder that does not exist.
    /// </summary>
    public static bool IsEmpty(string path) => Exists(path) && !System.IO.Directory.EnumerateFileSystemEntries(Path.Local(path)).Any();
    /// <summary>
    /// Deletes the folder with all it holds.
    /// </summary>
    public static void Delete(string path) => System.IO.Directory.Delete(Path.Local(path), true);
}
