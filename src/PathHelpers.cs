using System.IO;

namespace QuaraNo.Common.IO
{
    public static class PathHelpers
    {
        /// <summary>
        /// Joins the parts into one full path for the running system.
        /// </summary>
        public static string Normalize(string basePath, string name)
        {
            return Path.GetFullPath(Path.Combine(basePath, name));
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }
}
