namespace ServiceLayer.Helpers;

public static class VersionHelpers
{
    public static string Version => "1.7.0";
    public static string ReleaseDate => $"2025-07-03";
    /// <summary>
    /// This uses the local clock, so near New Year the year shown depends on the server's time
    /// zone.
    /// </summary>
    public static string CurrentYear => $"{DateTime.Now:yyyy}";

    /// <summary>
    /// System.Version needs two to four numeric parts, so a "v" prefix or a suffix throws. "1.7"
    /// and "1.7.0" are not treated as equal, because a missing part counts as lower.
    /// </summary>
    public static bool IsCurrentVersionOlderThanLatestVersion(string currentVersion, string latestVersion)
    {
        var currentVersionFormatted = new Version(currentVersion);
        var latestVersionFormatted = new Version(latestVersion);

        // Compare if latest version is greater than current version
        if (currentVersionFormatted.CompareTo(latestVersionFormatted) < 0)
        {
            return true; // A newer version exists
        }

        return false; // No newer version
    }
}
