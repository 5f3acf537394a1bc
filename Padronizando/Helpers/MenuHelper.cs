using Autodesk.AutoCAD.ApplicationServices;

namespace Padronizando.Helpers;

/// <summary>
/// The PADRONIZANDO menu group: what the host has loaded, and the command-line texts that load and
/// unload it.
/// </summary>
public static class MenuHelper
{
    private const string GroupName = "PADRONIZANDO";

    /// <summary>
    /// Reads the host's loaded menu groups through its late-bound (COM) application object; any
    /// failure gives Unknown.
    /// </summary>
    public static MenuGroupState Inspect(string cuixPath)
    {
        try
        {
            dynamic acad = Application.AcadApplication;
            foreach (dynamic group in acad.MenuGroups)
            {
                if (!string.Equals((string)group.Name, GroupName, StringComparison.OrdinalIgnoreCase)) continue;
                return string.Equals(Path.GetFullPath((string)group.MenuFileName), Path.GetFullPath(cuixPath),
                        StringComparison.OrdinalIgnoreCase)
                    ? MenuGroupState.Ours
                    : MenuGroupState.Stale;
            }
            return MenuGroupState.NotLoaded;
        }
        catch
        {
            return MenuGroupState.Unknown;
        }
    }

    /// <summary>Forward slashes, since a backslash is an escape inside a LISP string.</summary>
    public static string BuildLoadLisp(string cuixPath)
    {
        return $"(command \"_.CUILOAD\" \"{cuixPath.Replace("\\", "/")}\")(princ)\n";
    }

    public static string BuildUnloadLisp()
    {
        return $"(command \"_.CUIUNLOAD\" \"{GroupName}\")(princ)\n";
    }
}
