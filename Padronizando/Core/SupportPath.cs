using System.IO;

namespace Padronizando.Core
{
    /// <summary>
    /// Resolves paths inside the Support folder.
    /// </summary>
    public static class SupportPath
    {
        /// <summary>
        /// Returns the full path of a file in the Support folder, or null if it doesn't exist.
        /// </summary>
        public static string GetFile(string fileName)
        {
            var basePath = GlobalState.PathPadrao;
            // A null or empty base path gives null, so callers cannot tell "no folder" from "no
            // file".
            if (string.IsNullOrEmpty(basePath)) return null;

            string fullPath = Path.Combine(basePath, fileName);
            return File.Exists(fullPath) ? fullPath : null;
        }

        /// <summary>Returns the Support folder path with a trailing separator.</summary>
        public static string GetSupportFolder()
        {
            var basePath = GlobalState.PathPadrao;
            if (string.IsNullOrEmpty(basePath)) return null;
            // Example: "C:\\x\\Support" becomes "C:\\x\\Support\\"; a path already ending in
            // either slash is left as is.
            if (!basePath.EndsWith("\\") && !basePath.EndsWith("/"))
                basePath += "\\";
            return Directory.Exists(basePath) ? basePath : null;
        }

        /// <summary>True when the given file exists in the Support folder.</summary>
        public static bool FileExists(string fileName)
        {
            return GetFile(fileName) != null;
        }

        /// <summary>Returns padronizando.cuix in the Support folder's parent, or null if it doesn't exist.</summary>
        public static string GetMenuPath()
        {
            var basePath = GlobalState.PathPadrao;
            if (string.IsNullOrEmpty(basePath)) return null;
            // Trailing separators are trimmed first; otherwise GetParent would return the Support
            // folder itself rather than its parent.
            var parent = Directory.GetParent(basePath.TrimEnd('\\', '/'));
            if (parent == null) return null;
            string cuix = Path.Combine(parent.FullName, "padronizando.cuix");
            return File.Exists(cuix) ? cuix : null;
        }
    }
}
