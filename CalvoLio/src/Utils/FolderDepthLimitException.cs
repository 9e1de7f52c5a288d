/*
 * Exception that records the directory where a folder depth limit was reached, kept in mDirectory.
 */
using System;
using System.IO;

namespace CalvoLio.Utils
{
	internal class FolderDepthLimitException : Exception
	{
		public DirectoryInfo mDirectory;
		public FolderDepthLimitException(DirectoryInfo directory) : base("Folder depth hit on " + directory.FullName)
		{
			mDirectory = directory;
		}
	}
}
