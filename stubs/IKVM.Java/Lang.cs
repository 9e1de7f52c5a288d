// Stand-in for IKVM's java.lang: Throwable, RuntimeException, Class, ClassLoader, Thread, Long.
using System;

namespace java.lang
{
	public class Throwable : Exception
	{
		public Throwable(string message) : base(message) { }
		public Throwable(string message, Exception cause) : base(message, cause) { }
	}

	public class RuntimeException : Throwable
	{
		public RuntimeException(string message) : base(message) { }
		public RuntimeException(string message, Exception cause) : base(message, cause) { }
	}

	/// <summary>A .NET type seen as a Java class; its class loader is the assembly that holds it.</summary>
	public sealed class Class
	{
		private readonly Type type;
		private Class(Type type) { this.type = type; }
		public static implicit operator Class(Type type) => type == null ? null : new Class(type);
		public ClassLoader getClassLoader() => new ClassLoader(type.Assembly);
	}

	public class ClassLoader
	{
		internal System.Reflection.Assembly Assembly { get; }
		internal ClassLoader(System.Reflection.Assembly assembly) { Assembly = assembly; }
	}

	/// <summary>The current managed thread; each thread keeps its own context class loader.</summary>
	public class Thread
	{
		[ThreadStatic] private static Thread current;
		private ClassLoader contextClassLoader;
		public static Thread currentThread() => current ??= new Thread();
		public void setContextClassLoader(ClassLoader loader) { contextClassLoader = loader; }
	}

	public sealed class Long
	{
		private readonly long value;
		private Long(long value) { this.value = value; }
		public static Long valueOf(string s) => new Long(long.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
		public long longValue() => value;
	}
}
