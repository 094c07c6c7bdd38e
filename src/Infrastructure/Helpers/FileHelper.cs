using System.IO;

namespace SOSTAT.Services.Infrastructure.Helpers
{
    /// <summary>
    /// Checks only the syntax of a path. The file and its folder are never checked for existence.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Method to check if a path is valid path
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool IsFilePathValid(string sPath)
        {
            // A null path throws here rather than returning false.
            if (sPath.Trim() == string.Empty)
            {
                return false;
            }

            string directoryPath;
            string fileName;
            try
            {
                directoryPath = Path.GetPathRoot(sPath);
                fileName = Path.GetFileName(sPath);
            } 
            // GetPathRoot throws an exception if a portion of the path contains a Colon (:)
            // GetFileName throws an exception if path contains wildcard characters
            catch (System.ArgumentException) 
            {
                return false;
            }

            if (fileName.Trim() == string.Empty)
            {
                return false;
            }

            // Requires a root, so relative paths such as "data\\a.txt" are rejected. "C:\\a.txt"
            // passes.
            if (directoryPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || directoryPath == string.Empty)
            {
                return false;
            }

            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            return true;
        }
    }
}
