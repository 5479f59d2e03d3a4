/*
 * Named coroutine tasks, registered with an entry point, an exception handler, a period in
 * milliseconds and profiler hooks. The period can be changed later, and a task is removed by name.
 */
using System;

namespace Carbon.Core.Threading
{
	/// <summary>
	/// Contains coroutine registration and configuration.
	/// </summary>
	public interface ICoTaskRegistry
	{
		void RegisterCoTask(string name, Action entryPoint, Action<Exception> exceptionHandle, int periodMS, ProfilerHooks profilerHooks);
		void UnregisterCoTask(string name);
		void ModifyCoTaskPeriod(string name, int periodMS);
	}
}
