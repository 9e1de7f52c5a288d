// Stand-in for IKVM's java.util.logging: Handler, LogRecord, Level.
namespace java.util.logging
{
	public abstract class Handler
	{
		public abstract void close();
		public abstract void flush();
		public abstract void publish(LogRecord record);
	}

	public class LogRecord
	{
		private readonly Level level;
		private readonly string message;
		public Level getLevel() => level;
		public string getMessage() => message;
	}

	/// <summary>Levels are single instances, so they compare with ==.</summary>
	public sealed class Level
	{
		public static readonly Level SEVERE = new Level();
		private Level() { }
	}
}
