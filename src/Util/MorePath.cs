/*
 * Static path helpers, plus a rewrite of file paths in exception text. Each path a regex finds is
 * rebased under an application root from its first source-root segment and, if that file exists,
 * given the letter case stored on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Ixtarex.Util
{
    public static class MorePath
    {
        public static string GetRelative(string filePath, string folderPath)
        {
            Uri file = new Uri(filePath);
            // The trailing separator makes Uri treat the folder as a directory. For example, file
            // C:\a\b\c.txt and folder C:\a give b/c.txt, with forward slashes and escapes undone.
            Uri directory = new Uri( folderPath + 
                (folderPath.EndsWith(Path.DirectorySeparatorChar.ToString())?"":Path.DirectorySeparatorChar.ToString()));
            return Uri.UnescapeDataString(directory.MakeRelativeUri(file).ToString());
        }

        public static string GetDirectoryNameLinux(string filePath)
        {
            // Only forward slashes count: a/b/c gives a/b, while both /x and x give an empty
            // string.
            int lastForwardSlash = filePath.LastIndexOf('/');
            if (lastForwardSlash >= 0)
            {
                return filePath.Remove(lastForwardSlash);
            }
            else
            {
                return "";
            }
        }

        static Dictionary<string, DateTime> workaroundForDuplicateEvents = new Dictionary<string, DateTime>();

        /// <summary>
        /// Returns false when the file's last write time equals the one stored for this exact path
        /// string on the previous call; the first call for a path returns true.
        /// </summary>
        public static bool TestUniqueWriteEvent(string fullPath)
        {
            bool isUnique = true;

            DateTime currentEventLastWriteTime = File.GetLastWriteTime(fullPath);

            DateTime previousEventLastWriteTime;
            if (workaroundForDuplicateEvents.TryGetValue(fullPath, out previousEventLastWriteTime))
            {
                isUnique = previousEventLastWriteTime != currentEventLastWriteTime;
            }

            workaroundForDuplicateEvents[fullPath] = currentEventLastWriteTime;

            return isUnique;
        }

        private static string RecaseStackLine(string path, string appRoot, params string[] sourceRoots)
        {
            var parts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Drops segments up to the first that equals a source root, ignoring case. With no
            // match nothing is left, the combined path is appRoot itself, and the original path
            // comes back.
            var relevantParts = parts.SkipWhile(s => sourceRoots.All(r => string.Compare(r, s, StringComparison.OrdinalIgnoreCase) != 0));

            var relevantPart = string.Join(Path.DirectorySeparatorChar.ToString(), relevantParts);

            if (appRoot == null)
            {
                return path;
            }

            var repaired = Path.Combine(appRoot, relevantPart);

            if (File.Exists(repaired))
            {
                repaired = GetProperFilePathCapitalization(repaired);
                return repaired;
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Recurses up to the root, which keeps its name as given, then asks each parent for the
        /// matching entry and uses its stored casing.
        /// </summary>
        private static string GetProperDirectoryCapitalization(DirectoryInfo dirInfo)
        {
            DirectoryInfo parentDirInfo = dirInfo.Parent;
            return parentDirInfo == null ? dirInfo.Name : Path.Combine(GetProperDirectoryCapitalization(parentDirInfo), parentDirInfo.GetDirectories(dirInfo.Name)[0].Name);
        }

        private static string GetProperFilePathCapitalization(string filename)
        {
            var fi = new FileInfo(filename);
            DirectoryInfo dirInfo = fi.Directory;
            return Path.Combine(GetProperDirectoryCapitalization(dirInfo), dirInfo.GetFiles(fi.Name)[0].Name);
        }
        
        static Regex fileCapture = new Regex(@"(?<=^\s*at\s+.+\s+in\s+).+(?=:line.*$)", RegexOptions.Multiline);

        public static string RecaseStackFileNames(string exceptionString, string appRoot, params string[] sourceRoots)
        {
            return fileCapture.Replace(exceptionString, m => RecaseStackLine(m.Value, appRoot, sourceRoots));
        }

    }
}
