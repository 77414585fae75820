using System;
using System.IO;

namespace ALRATO.Shared.Util
{

	public static class FileUtil
	{

        public static DirectoryInfo CreateDirectory(string directory)
        {
            return CreateDirectory(directory, false);
        }

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="deleteIfExists">true if the directory should be deleted if it already exists.</param>
        public static DirectoryInfo CreateDirectory(string directory, bool deleteIfExists)
		{
            // Any failure, including an invalid path, is rethrown as FrameworkApplicationException
            // naming the directory.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                CreateDirectoryInternal(dirInfo, deleteIfExists);
                return dirInfo;
            }
            catch (Exception e)
            {
                throw new FrameworkApplicationException(@"Error creating directory " + directory, e);
            }
        }

        public static void CreateDirectory(DirectoryInfo dirInfo, bool deleteIfExists = false)
        {
            // A null DirectoryInfo is ignored.
            if (dirInfo == null)
            {
                return;
            }
            try
            {
                CreateDirectoryInternal(dirInfo, deleteIfExists);
            }
            catch (Exception e)
            {
                throw new FrameworkApplicationException(@"Error creating directory " + dirInfo.FullName, e);
            }
        }

        private static void CreateDirectoryInternal(DirectoryInfo dirInfo, bool deleteIfExists)
        {
            bool recreate = false;
            // The existing tree is deleted recursively, then created again empty.
            if (deleteIfExists && dirInfo.Exists)
            {
                recreate = true;
                dirInfo.Delete(true);
                // DirectoryInfo caches Exists and Attributes. Refresh makes later reads see the
                // delete and the create.
                dirInfo.Refresh();
            }

            if (recreate || !dirInfo.Exists)
            {
                dirInfo.Create();
                dirInfo.Refresh();
                // Set only on a newly created folder, marking it to be skipped by the Windows
                // content indexer. An existing folder keeps its attributes.
                dirInfo.Attributes |= FileAttributes.NotContentIndexed;
            }
        }

		public static string GetRelativePath(string relativeTo, string path)
		{
            if (string.IsNullOrEmpty(relativeTo))
			{
				throw new ArgumentNullException("relativeTo");
			}

			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}

            string fullTo = Path.GetFullPath(relativeTo);
			string fullPath = Path.GetFullPath(path);

			// The trailing separator makes Uri treat the base as a folder; without it, the last
			// segment would count as a file. Example: base C:\a\b and path C:\a\b\c\d.txt give
			// c\d.txt.
			var uriTo = new Uri(AppendDirectorySeparatorChar(fullTo));
			var uri = new Uri(fullPath);

            // On a scheme mismatch the path is returned exactly as given, not as a full path.
            if (uriTo.Scheme != uri.Scheme)
			{
				return path;
			}

			// Unescaping restores characters such as spaces, which Uri encodes as %20.
			return Uri.UnescapeDataString(uriTo.MakeRelativeUri(uri).ToString()).Replace('/', Path.DirectorySeparatorChar);
		}

		private static string AppendDirectorySeparatorChar(string path)
		{
			// Append a slash only if the path is a directory and does not have a slash.
			if (!string.IsNullOrEmpty(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				return path + Path.DirectorySeparatorChar;
			}

			return path;
		}

    }

}
