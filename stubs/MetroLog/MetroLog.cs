// Stand-in for MetroLog (LogLevel, ILogger, LogManagerFactory and its configuration): loggers write one line per
// event to the configured targets, or to the console while no target has been added.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using MetroLog.Targets;

namespace MetroLog
{
	/// <summary>
	/// Info and Warn are absent here, unlike MetroLog's LogLevel, which runs Trace, Debug, Info,
	/// Warn, Error, Fatal, so a range from Debug to Error covers only those two levels and nothing
	/// lies between them.
	/// </summary>
	public enum LogLevel { Trace, Debug, Error, Fatal }

	public interface ILogger
	{
		void Log(LogLevel level, string message, Exception ex);
		void Log(LogLevel level, string message, params object[] ps);
	}

	public static class LogManagerFactory
	{
		public static LoggingConfiguration DefaultConfiguration { get; } = new LoggingConfiguration();
		public static LogManager DefaultLogManager { get; } = new LogManager(DefaultConfiguration);
	}

	public class LogManager
	{
		private readonly LoggingConfiguration _config;
		private readonly ConcurrentDictionary<string, ILogger> _loggers = new ConcurrentDictionary<string, ILogger>();

		internal LogManager(LoggingConfiguration config) { _config = config; }

		public ILogger GetLogger(string name) => _loggers.GetOrAdd(name ?? "", n => new Logger(n, _config));
	}

	public class LoggingConfiguration
	{
		private readonly List<(LogLevel Min, LogLevel Max, Target Target)> _targets = new List<(LogLevel, LogLevel, Target)>();
		private readonly ConsoleTarget _console = new ConsoleTarget();

		public bool IsEnabled { get; set; } = true;

		public void AddTarget(LogLevel min, LogLevel max, Target target)
		{
			lock (_targets) _targets.Add((min, max, target));
		}

		internal void Write(LogLevel level, string line)
		{
			if (!IsEnabled) return;
			lock (_targets)
			{
				if (_targets.Count == 0) _console.Write(line);
				foreach (var t in _targets)
					if (level >= t.Min && level <= t.Max) t.Target.Write(line);
			}
		}
	}

	internal class Logger : ILogger
	{
		private readonly string _name;
		private readonly LoggingConfiguration _config;

		public Logger(string name, LoggingConfiguration config) { _name = name; _config = config; }

		public void Log(LogLevel level, string message, Exception ex)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}|{1}|{2}|{3}|{4}", DateTime.Now, level.ToString().ToUpperInvariant(),
				Thread.CurrentThread.ManagedThreadId, _name, message);
			if (ex != null) line += " --> " + ex;
			_config.Write(level, line);
		}

		public void Log(LogLevel level, string message, params object[] ps)
		{
			Log(level, ps == null || ps.Length == 0 ? message : string.Format(message ?? "", ps), (Exception)null);
		}
	}
}
