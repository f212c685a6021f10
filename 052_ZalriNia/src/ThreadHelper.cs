using System.Threading;
using System;
using System.Linq;

/// <summary>
/// Provides helper methods for multi-threading operations.
/// </summary>
public static class ThreadHelper
{
	/// <summary>
	/// Executes <paramref name="func"/> on a new <see cref="Thread"/> with <paramref name="threadInit"/> optionally
	/// adjusting the new thread before it's started.
	/// </summary>
	/// <typeparam name="TResult">Type of value to return from <paramref name="func"/>.</typeparam>
	/// <param name="func">Function to execute on a new thread.</param>
	/// <param name="threadInit">Optional callback that can adjust the <see cref="Thread"/> instance running
	/// <paramref name="func"/> before it is started.</param>
	/// <returns>Return value from <paramref name="func"/>. If an exception occurs during its execution,
	/// it is rethrown on the calling thread.</returns>
	/// <remarks>
	/// The new thread copies its culture, priority, and background status
	/// from the thread which the method is called from.
	/// </remarks>
	public static TResult ExecuteOnNewThread<TResult>(Func<TResult> func, Action<Thread> threadInit)
	{
		var result = default(TResult);
		Exception caughtException = null;

		var workerThreadStart = new ThreadStart(() =>
		{
			try
			{
				result = func();
			}
			catch (Exception ex)
			{
				caughtException = ex;
			}
			finally
			{
				Thread.MemoryBarrier();
			}
		});

		var currentThread = Thread.CurrentThread;
		var thread = new Thread(workerThreadStart)
			{
				IsBackground = currentThread.IsBackground,
				Priority = currentThread.Priority,
				CurrentCulture = currentThread.CurrentCulture,
				CurrentUICulture = currentThread.CurrentUICulture
			};

		if (threadInit != null)
		{
			threadInit(thread);
		}

		try
		{
			thread.Start();
			thread.Join();
		}
		catch (ThreadAbortException)
		{
			thread.Abort();
		}

		Thread.MemoryBarrier();

		if (caughtException != null)
		{
			throw caughtException;
		}

		return result;
	}

	/// <summary>
	/// Executes <paramref name="func"/> on a new <see cref="Thread"/> with <paramref name="apartmentState"/>.
	/// </summary>
	/// <typeparam name="TResult">Type of value to return from <paramref name="func"/>.</typeparam>
	/// <param name="func">Function to execute on a new thread.</param>
	/// <param name="apartmentState"><see cref="ApartmentState"/> of the thread to execute in.</param>
	/// <returns>Return value from <paramref name="func"/>. If an exception occurs during its execution,
	/// it is rethrown on the calling thread.</returns>
	/// <remarks>
	/// The new thread copies its culture, priority, and background status
	/// from the thread which the method is called from.
	/// </remarks>
	public static TResult ExecuteOnApartmentState<TResult>(Func<TResult> func, ApartmentState apartmentState)
	{
		return ThreadHelper.ExecuteOnNewThread<TResult>(func, thread => thread.SetApartmentState(apartmentState));
	}

	/// <summary>
	/// Executes <paramref name="action"/> on a new <see cref="Thread"/> with <paramref name="apartmentState"/>.
	/// </summary>
	/// <param name="action">Action to execute on a new thread.</param>
	/// <param name="apartmentState"><see cref="ApartmentState"/> of the thread to execute in.</param>
	/// <exception cref="Exception">If an exception occurs during the execution of <paramref name="action"/>, it is rethrown.</exception>
	/// <remarks>
	/// The new thread copies its culture, priority, and background status
	/// from the thread which the method is called from.
	/// </remarks>
	public static void ExecuteOnApartmentState(Action action, ApartmentState apartmentState)
	{
		var dummyFunc = new Func<object>(() => { action(); return null; });
		ThreadHelper.ExecuteOnApartmentState<object>(dummyFunc, apartmentState);
	}

	/// <summary>
	/// Executes <paramref name="func"/> on a new <see cref="Thread"/> with <see cref="ApartmentState.STA"/>.
	/// </summary>
	/// <typeparam name="TResult">Type of value to return from <paramref name="func"/>.</typeparam>
	/// <param name="func">Function to execute on a new thread.</param>
	/// <returns>Return value from <paramref name="func"/>. If an exception occurs during its execution,
	/// it is rethrown on the calling thread.</returns>
	/// <remarks>
	/// The new thread copies its culture, priority, and background status
	/// from the thread which the method is called from.
	/// </remarks>
	public static TResult ExecuteOnSTA<TResult>(Func<TResult> func)
	{
		return ThreadHelper.ExecuteOnApartmentState<TResult>(func, ApartmentState.STA);
	}

	/// <summary>
	/// Executes <paramref name="action"/> on a new <see cref="Thread"/> with <see cref="ApartmentState.STA"/>.
	/// </summary>
	/// <param name="action">Action to execute on a new thread.</param>
	/// <exception cref="Exception">If an exception occurs during the execution of <paramref name="action"/>, it is rethrown.</exception>
	/// <remarks>
	/// The new thread copies its culture, priority, and background status
	/// from the thread which the method is called from.
	/// </remarks>
	public static void ExecuteOnSTA(Action action)
	{
		ThreadHelper.ExecuteOnApartmentState(action, ApartmentState.STA);
	}
}
