/*
 * Expands placeholders in strings from version data. Each {name} is replaced with a value from the
 * installation, product, version or channel, and then %VAR% references are expanded. That second
 * step also covers references produced by placeholders, such as startmenu, which yields
 * %ProgramData%. An unknown name is put back as {name}, so such text passes through unchanged.
 */
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Installer.Client.ApiClient;
using System.Diagnostics.CodeAnalysis;
using Installer.Client.Core.Internal;
using Installer.Utilities;
using System.Runtime.InteropServices.ComTypes;
using Installer.Models;
using Installer.Models.Responses;


namespace Installer.Client.Core.Utilities;
internal static class Variables
{
     internal static string? ExpandString(string? inpt, Installation inst, MetaData meta)
     {
        if(inpt == null) return null;

        string output = inpt;
        // The lazy .+? stops at the first closing brace. Group 1 is the whole "{x}" and group 2 is
        // "x". An empty "{}" is not matched. Replace changes every copy of the token at once, so a
        // repeated placeholder is handled by its first match.
        var exprs = Regex.Matches(inpt, @"(\{(.+?)\})");
        foreach(Match expr in exprs) {
            output = output.Replace(expr.Groups[1].Value, ExpandSingle(expr.Groups[2].Value, inst, meta));
        }
        // Runs after placeholder replacement, so environment references inside the inserted values
        // get resolved too.
        output = Environment.ExpandEnvironmentVariables(output);
        return output;
    }

    internal static string? ExpandString(string? inpt, MetaData meta)
    {
        if(inpt == null) return null;

        string output = inpt;
        var exprs = Regex.Matches(inpt, @"(\{(.+?)\})");
        foreach(Match expr in exprs) {
            output = output.Replace(expr.Groups[1].Value, ExpandSingle(expr.Groups[2].Value, meta));
        }
        output = Environment.ExpandEnvironmentVariables(output);
        return output;
    }

    /// <summary>
    /// Only this overload knows the install location. Without an installation, appdir and appfolder
    /// reach the default branch and stay in braces.
    /// </summary>
    internal static string ExpandSingle(string inpt, Installation inst, MetaData meta)
    {
       if(inpt == "appdir" || inpt == "appfolder") 
           return inst.Location;
       else 
           return ExpandSingle(inpt, meta);
    }

    internal static string ExpandSingle(string inpt, MetaData meta)
    {
        // If parsing fails, result stays null, and vers_short_number and vers_major then give "".
        SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out VersionNumber? result);

        switch (inpt) {
        case "startmenu":
            return $"%ProgramData%\\Microsoft\\Windows\\Start Menu\\Programs\\{meta.Product.Name}";
        case "arkeysdir":
            return FileSystem.ObleroRoot();
        case "arkeydata":
            return FileSystem.ObleroData;
        case "arkeyuser":
            return FileSystem.UserData;
        case "arkeyshared":
            return Sharpunits.IO.Path.Combine(FileSystem.ObleroRoot(), "shared");
        case "vers_number":
            return meta.Version.ProductVersionNumber;
        case "vers_short_number":
            return result?.ToStableString() ?? "";
        case "vers_major":
            // A null result gives "" through the interpolation.
            return $"{result?.Major}";
        case "vers_id":
            return meta.Version.ProductVersionId.ToString();
        case "prod_name":
            return meta.Product.Name;
        case "prod_id":
            return meta.Product.ProductId.ToString();
        case "channel":
            // Gives a leading space, for example " (Beta)", so it can be added straight after a
            // name or version.
            return meta.Channel.AppendNameToVersion ? $" ({meta.Channel.Name})" : "";
        default:
            // For example, "foo" gives "{foo}", so the text is left as it was.
            return $"{{{inpt}}}";
        }
    }
}
