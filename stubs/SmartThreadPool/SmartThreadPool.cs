// Stand-in for Amib.Threading's SmartThreadPool: dedicated background worker threads run queued work items in
// order, at most Concurrency at a time (0 holds the queue); idle workers end after the idle timeout.
// Cancel marks an item cancelled (a queued item never runs; a running one sees IsWorkItemCanceled).
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
	public delegate void Action();
	public delegate TResult Func<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

	public class SmartThreadPool
	{
		private static readonly AsyncLocal<WorkItem> _current = new AsyncLocal<WorkItem>();

		private readonly object _lock = new object();
		private readonly LinkedList<WorkItem> _queue = new LinkedList<WorkItem>();
		private readonly HashSet<WorkItem> _running = new HashSet<WorkItem>();
		private readonly int _idleTimeoutMs;
		private int _concurrency;
		private int _threads;
		private bool _shutdown;

		public SmartThreadPool(int idleTimeoutMs, int maxThreads)
		{
			_idleTimeoutMs = idleTimeoutMs;
			_concurrency = maxThreads;
		}

		/// <summary>True inside a running work item whose item has been cancelled.</summary>
		public static bool IsWorkItemCanceled => _current.Value?.IsCanceled ?? false;

		/// <summary>Threads running a work item now (queued items do not count).</summary>
		public int InUseThreads { get { lock (_lock) return _running.Count; } }

		/// <summary>How many work items may run at once; lowering it lets running items finish.</summary>
		public int Concurrency
		{
			set { lock (_lock) { _concurrency = value; StartWorkers(); Monitor.PulseAll(_lock); } }
		}

		public IWorkItemResult QueueWorkItem(Action action)
		{
			return Enqueue(new WorkItem<object>(this, () => { action(); return null; }));
		}

		public IWorkItemResult<TResult> QueueWorkItem<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			return Enqueue(new WorkItem<TResult>(this, () => func(arg1, arg2, arg3, arg4)));
		}

		private WorkItem<T> Enqueue<T>(WorkItem<T> item)
		{
			lock (_lock)
			{
				if (_shutdown) throw new System.InvalidOperationException("The pool has been shut down");
				_queue.AddLast(item);
				StartWorkers();
				Monitor.PulseAll(_lock);
			}
			return item;
		}

		/// <summary>Blocks until nothing is queued or running.</summary>
		public void WaitForIdle()
		{
			lock (_lock)
			{
				while (_queue.Count > 0 || _running.Count > 0) Monitor.Wait(_lock);
			}
		}

		/// <summary>Cancels every queued and running item.</summary>
		public void Cancel()
		{
			lock (_lock)
			{
				foreach (WorkItem item in new List<WorkItem>(_queue)) CancelItem(item);
				foreach (WorkItem item in _running) CancelItem(item);
			}
		}

		/// <summary>Cancels all work and lets the workers end; no more items can be queued.</summary>
		public void Shutdown()
		{
			lock (_lock)
			{
				_shutdown = true;
				Cancel();
				Monitor.PulseAll(_lock);
			}
		}

		// Returns false for an item that finished without being cancelled; a queued item leaves the queue.
		internal bool CancelItem(WorkItem item)
		{
			lock (_lock)
			{
				if (item.IsCanceled) return true;
				if (item.IsCompleted) return false;
				item.IsCanceled = true;
				if (_queue.Remove(item))
				{
					item.Complete(null);
					Monitor.PulseAll(_lock);
				}
				return true;
			}
		}

		// Called under _lock: starts as many workers as queued items can use now.
		private void StartWorkers()
		{
			int idle = _threads - _running.Count;
			int wanted = System.Math.Min(_queue.Count, _concurrency - _running.Count) - idle;
			for (; wanted > 0; wanted--)
			{
				_threads++;
				new Thread(Work) { IsBackground = true, Name = "SmartThreadPool worker" }.Start();
			}
		}

		private void Work()
		{
			while (true)
			{
				WorkItem item;
				lock (_lock)
				{
					bool timedOut = false;
					while (_shutdown || _queue.Count == 0 || _running.Count >= _concurrency)
					{
						// An item queued just as the wait timed out was counted on this worker: it stays for it.
						if (_shutdown || timedOut)
						{
							_threads--;
							return;
						}
						timedOut = !Monitor.Wait(_lock, _idleTimeoutMs);
					}
					item = _queue.First.Value;
					_queue.RemoveFirst();
					_running.Add(item);
				}

				_current.Value = item;
				System.Exception error = item.Run();
				_current.Value = null;

				lock (_lock)
				{
					_running.Remove(item);
					item.Complete(error);
					Monitor.PulseAll(_lock);
				}
			}
		}
	}

	public interface IWorkItemResult
	{
		/// <summary>Cancels the item; true unless it had already finished without being cancelled.</summary>
		bool Cancel();
	}

	public interface IWorkItemResult<TResult> : IWorkItemResult
	{
		/// <summary>Waits for the item; a failure is rethrown wrapped in WorkItemResultException.</summary>
		TResult Result { get; }
	}

	public class WorkItemResultException : System.Exception
	{
		public WorkItemResultException(string message, System.Exception inner) : base(message, inner) { }
	}

	internal abstract class WorkItem
	{
		private readonly SmartThreadPool _pool;
		private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
		private volatile bool _canceled;
		protected System.Exception Error;

		protected WorkItem(SmartThreadPool pool) { _pool = pool; }

		public bool IsCanceled { get => _canceled; set => _canceled = value; }
		public bool IsCompleted => _done.IsSet;

		public abstract System.Exception Run();

		internal void Complete(System.Exception error)
		{
			Error = error;
			_done.Set();
		}

		public bool Cancel() => _pool.CancelItem(this);

		protected void WaitDone() => _done.Wait();
	}

	internal sealed class WorkItem<T> : WorkItem, IWorkItemResult<T>
	{
		private readonly System.Func<T> _func;
		private T _result;
		private bool _ran;

		public WorkItem(SmartThreadPool pool, System.Func<T> func) : base(pool) { _func = func; }

		public override System.Exception Run()
		{
			try
			{
				_result = _func();
				_ran = true;
				return null;
			}
			catch (System.Exception e)
			{
				return e;
			}
		}

		public T Result
		{
			get
			{
				WaitDone();
				if (Error != null) throw new WorkItemResultException("The work item failed: " + Error.Message, Error);
				if (!_ran) throw new WorkItemResultException("The work item was cancelled", new System.OperationCanceledException());
				return _result;
			}
		}
	}
}
