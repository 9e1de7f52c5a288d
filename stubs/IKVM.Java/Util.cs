// Stand-in for IKVM's java.util: Collection, List, ArrayList, Map, HashMap, StringTokenizer, Date.
using System;
using System.Collections;
using System.Collections.Generic;

namespace java.util
{
	public interface Collection
	{
		bool add(object o);
		int size();
		bool contains(object o);
	}

	public interface List : Collection
	{
		object get(int index);
	}

	public class ArrayList : List
	{
		private readonly List<object> items = new List<object>();
		public ArrayList() { }
		/// <summary>A copy of c, which is a java.util.List (the only Collection here).</summary>
		public ArrayList(Collection c)
		{
			var list = (List)c;
			for (int i = 0; i < list.size(); i++) items.Add(list.get(i));
		}
		public bool add(object o) { items.Add(o); return true; }
		public int size() => items.Count;
		public bool contains(object o) => items.Contains(o);
		public object get(int index) => items[index];
	}

	/// <summary>Entries can be enumerated (.NET side) in insertion order.</summary>
	public interface Map : IEnumerable<KeyValuePair<object, object>>
	{
		object put(object key, object value);
	}

	public class HashMap : Map
	{
		private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
		public object put(object key, object value)
		{
			entries.TryGetValue(key, out object previous);
			entries[key] = value;
			return previous;
		}
		public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => entries.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Splits on any of the delimiter characters; empty tokens are skipped.</summary>
	public class StringTokenizer
	{
		private readonly string[] tokens;
		private int next;
		public StringTokenizer(string str, string delim)
		{
			tokens = str.Split(delim.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
		public bool hasMoreElements() => next < tokens.Length;
		public string nextToken() => tokens[next++];
	}

	/// <summary>A point in time as milliseconds since 1970-01-01 UTC.</summary>
	public class Date
	{
		private readonly long time;
		public Date(long time) { this.time = time; }
		public long getTime() => time;
	}
}
