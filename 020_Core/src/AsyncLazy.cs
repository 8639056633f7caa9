using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Core
{
	/// <summary>
	/// Provides support for asynchronous lazy initialization. This type is fully threadsafe.
	/// </summary>
	/// <typeparam name="T">The type of object that is being asynchronously initialized.</typeparam>
	public sealed class AsyncLazy<T>
	{
		/// <summary>
		/// The underlying lazy task.
		/// </summary>
		private readonly Lazy<Task<T>> _instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncLazy{T}"/> class.
		/// </summary>

		/// <param name="instance">The underlying lazy task.</param>
		public AsyncLazy(Lazy<Task<T>> instance)
		{
			// Rejected here so a null inner lazy fails at construction rather than at the first
			// await.
			if (instance == null)
				throw new ArgumentNullException("instance");
			_instance = instance;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncLazy{T}"/> class.

		/// </summary>
		/// <param name="taskFactory">The delegate that is invoked on a background thread to produce the value when it is needed.</param>
		public AsyncLazy(Func<T> taskFactory)
		{
			if (taskFactory == null)
				throw new ArgumentNullException("taskFactory");
			// Task.Run moves the synchronous factory onto the thread pool, so the first awaiter is
			// not blocked while it runs. Lazy creates the task only once, even when several
			// threads await at the same moment.
			_instance = new Lazy<Task<T>>(() => Task.Run(taskFactory));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncLazy{T}"/> class.
		/// </summary>

		/// <param name="taskFactory">The delegate that is invoked on a background thread to produce the value when it is needed.</param>
		public AsyncLazy(Func<Task<T>> taskFactory)
		{
			if (taskFactory == null)
				throw new ArgumentNullException("taskFactory");
			// Task.Run unwraps the returned task, so the awaited result is T and not Task<T>.
			_instance = new Lazy<Task<T>>(() => Task.Run(taskFactory));
		}

		/// <summary>
		/// Converts to the underlying lazy.
		/// </summary>
		/// <param name="asyncLazy">The AsyncLazy instance.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="asyncLazy"/> is <c>null</c>.</exception>
		public static implicit operator Lazy<Task<T>>(AsyncLazy<T> asyncLazy)
		{
			if (asyncLazy == null)
				throw new ArgumentNullException("asyncLazy");
			return asyncLazy._instance;
		}

		/// <summary>
		/// Gets an awaiter used to await this instance.
		/// </summary>
		public TaskAwaiter<T> GetAwaiter()
		{
			// The first await starts the work. Every later await shares the same cached task, so a
			// fault is rethrown on every await and the factory is never retried.
			return _instance.Value.GetAwaiter();
		}
	}
}
