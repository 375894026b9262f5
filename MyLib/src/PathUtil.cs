/*
 * Strips the extension from a path while keeping its directory part, by rejoining the directory
 * with the bare file name.
 */
using System.IO;

namespace MyLib
{
    public static class PathUtil
    {
        public static string GetPathWithoutExtension(string path)
        {
            return Path.Combine(
                Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path)
                );
        }
    }

}
