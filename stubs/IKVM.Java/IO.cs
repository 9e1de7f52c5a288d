// Stand-in for IKVM's java.io: File (a path on the local file system) and InputStream.
namespace java.io
{
	public class File
	{
		private readonly string path;
		public File(string path) { this.path = path; }
		public string getPath() => path;
		public string getName() => System.IO.Path.GetFileName(path);
		public bool exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);
		public long length() => System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length : 0L;
		public bool canRead()
		{
			try
			{
				using (System.IO.File.OpenRead(path)) return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}

	public abstract class InputStream
	{
		/// <summary>Reads up to b.Length bytes; returns the count, or -1 at the end of the stream.</summary>
		public abstract int read(byte[] b);
		public virtual void close() { }
	}
}
