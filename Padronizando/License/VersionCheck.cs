namespace Padronizando.License;

/// <summary>
/// Compares dotted versions part by part as numbers, so 1.10.0 is above 1.6.17.
/// </summary>
public static class VersionCheck
{
    /// <summary>True only when latest reads as a higher version than current; empty or unreadable gives false.</summary>
    public static bool IsOutdated(string current, string latest)
    {
        var installed = Parts(current);
        var available = Parts(latest);
        if (installed == null || available == null) return false;

        for (int i = 0; i < Math.Max(installed.Length, available.Length); i++)
        {
            int have = i < installed.Length ? installed[i] : 0;
            int offered = i < available.Length ? available[i] : 0;
            if (offered != have) return offered > have;
        }
        return false;
    }

    private static int[] Parts(string version)
    {
        var parts = (version ?? "").Trim().Split('.');
        var numbers = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!int.TryParse(parts[i], out numbers[i])) return null;
        return numbers;
    }
}
