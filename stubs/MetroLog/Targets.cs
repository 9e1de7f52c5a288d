// Stand-in for MetroLog.Targets (Target, FileTargetBase, FileTarget; ConsoleTarget, the default): the file target appends lines
// to one file per day in its folder and deletes that folder's log files older than RetainDays.
using System;
using System.IO;

namespace MetroLog.Targets
{
	public abstract class Target
	{
		protected internal abstract void Write(string line);
	}

	internal class ConsoleTarget : Target
	{
		protected internal override void Write(string line) => Console.WriteLine(line);
	}

	public abstract class FileTargetBase : Target
	{
		private readonly string _folder;
		private StreamWriter _writer;
		private string _path;

		protected FileTargetBase(string folder) { _folder = folder; }

		public bool KeepLogFilesOpenForWrite { get; set; }
		public int RetainDays { get; set; } = 30;

		protected internal override void Write(string line)
		{
			lock (this)
			{
				string path = Path.Combine(_folder, "Log - " + DateTime.Now.ToString("yyyyMMdd") + ".log");
				if (path != _path)
				{
					_writer?.Dispose();
					_writer = null;
					_path = path;
					Directory.CreateDirectory(_folder);
					DeleteOldFiles();
				}
				if (!KeepLogFilesOpenForWrite)
				{
					_writer?.Dispose();
					_writer = null;
					File.AppendAllText(path, line + Environment.NewLine);
					return;
				}
				_writer ??= new StreamWriter(path, true) { AutoFlush = true };
				_writer.WriteLine(line);
			}
		}

		private void DeleteOldFiles()
		{
			DateTime limit = DateTime.Now.Date.AddDays(-RetainDays);
			foreach (string file in Directory.GetFiles(_folder, "Log - *.log"))
				if (File.GetLastWriteTime(file) < limit) File.Delete(file);
		}
	}

	public class FileTarget : FileTargetBase
	{
		public FileTarget(string folder) : base(folder) { }
	}
}
