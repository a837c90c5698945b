/*
 * Copies and deletes directory trees. CopyFiles recurses depth-first and creates each target
 * directory before copying into it. RemoveFolder first empties the folder through the private
 * RemoveFilesInFolder, then deletes it. RemoveFilesInFolder calls RemoveFolder again for each
 * subdirectory, so the two recurse into each other. Failures are logged as warnings and reported
 * through the returned bool instead of being thrown.
 */
using System;
using System.IO;
using Shared.Debug;

namespace Shared.Utility
{
    public static class Filesystem
    {
        public static void CopyFiles(string sourceDir, string targetDir)
        {
            // CreateDirectory does nothing if the directory already exists, so copying into an
            // existing tree works.
            Directory.CreateDirectory(targetDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                // The overwrite flag replaces files that already exist in the target.
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                var name = Path.GetFileName(subDir);

                if (string.IsNullOrEmpty(name))
                {
                    continue;  // can happen with symbolic links
                }

                CopyFiles(subDir, Path.Combine(targetDir, name));
            }
        }

        public static bool RemoveFilesInFolder(string folderName, bool logFileErrors = true)
        {
            return RemoveFilesInFolder(new DirectoryInfo(folderName), logFileErrors);
        }

        public static bool RemoveFolder(string folderName, bool logFileErrors = true)
        {
            var dirInfo = new DirectoryInfo(folderName);

            // Emptying comes first; the recursive Delete afterwards still runs even if that step
            // reported failure.
            var isSuccess = RemoveFilesInFolder(dirInfo, logFileErrors);
            try
            {
                dirInfo.Delete(true);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Log.Warn("Could not remove target directory " + dirInfo.Name + " with reason " + ex.Message);
            }

            return isSuccess;
        }

        private static bool RemoveFilesInFolder(DirectoryInfo dirInfo, bool logFileErrors = true)
        {
            // A missing folder counts as failure. RemoveFolder then also gets an exception from
            // Delete and logs it.
            if (!dirInfo.Exists)
            {
                return false;
            }

            var isSuccess = true;

            foreach (var subFile in dirInfo.GetFiles())
            {
                try
                {
                    subFile.Delete();
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    if (logFileErrors)
                    {
                        Log.Warn("Could not remove file " + subFile.Name + " with reason " + ex.Message);
                    }
                }
            }

            foreach (var subDir in dirInfo.GetDirectories())
            {
                // The && short-circuits: after the first failure, later subdirectories are not
                // passed to RemoveFolder. Nested calls use the default logFileErrors of true.
                isSuccess = isSuccess && RemoveFolder(subDir.FullName);
                try
                {
                    // RemoveFolder normally deletes the directory already, so this check avoids
                    // deleting it a second time.
                    if (Directory.Exists(subDir.FullName))
                    {
                        subDir.Delete();
                    }
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    Log.Warn("Could not remove directory " + subDir.Name + " with reason " + ex.Message);
                }
            }

            return isSuccess;
        }
    }
}
