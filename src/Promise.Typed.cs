/*
 * Adds typed payload callbacks on top of the base promise state. Resolve and Reject first set the
 * base state, which invokes the untyped state callbacks, and then invoke the typed resolve or
 * reject callbacks, all under the instance lock. OnDone and OnReject register a callback and
 * invoke it at once when the promise has already reached the matching state. Each of these methods
 * returns this so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Core
{
	public partial class Promise<T> : Promise
	{
		/// <summary>
		/// Should only be invoked if State == Resolved already.
		/// </summary>
		event Action<T> ResolveCallbacks;

		/// <summary>
		/// Should only be invoked if State == Rejected already.
		/// </summary>
		event Action<string> RejectCallbacks;

		/// <summary>
		/// The data this promise was resolved with; default until Resolve.
		/// </summary>
		public T Data { get; private set; }

		/// <summary>
		/// Useful diagnostic function to get the callbacks of this promise at runtime.
		/// </summary>
		protected IEnumerable<Delegate> ResolveInvocationList
		{
			get => ResolveCallbacks?.GetInvocationList() ?? new Delegate[0];
		}

		/// <summary>
		/// Called by whatever function created this promise, to resolve the promise with some data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual Promise<T> Resolve(T data)
		{
			lock (this)
			{
				Data = data;
				// State callbacks run before the resolve callbacks. A state observer therefore
				// sees Resolved before any OnDone handler has received the data.
				SetState(PromiseState.Resolved);

				// Exceptions thrown by resolve callbacks are caught here and do not reach the
				// caller of Resolve.
				if (ResolveCallbacks != null)
					foreach (Action<T> callback in ResolveCallbacks.GetInvocationList())
					{
						try
						{
							callback(data);
						}
						catch (Exception e)
						{
							System.Diagnostics.Trace.TraceError(e.ToString());
						}
					}
			}
			return this;
		}

		/// <summary>
		/// Called by whatever function created this promise, if it failed to do what it was supposed to (deliver the promised resource).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Promise<T> Reject(string format, params object[] args)
		{
			// The message is built with String.Format, so braces in format must follow composite
			// formatting rules.
			return Reject(String.Format(format, args));
		}

		/// <summary>
		/// Called by whatever function created this promise, if it failed to do what it was supposed to (deliver the promised resource).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Promise<T> Reject(string rejectionMessage)
		{
			lock (this)
			{
				this.rejectionMessage = rejectionMessage;
				SetState(PromiseState.Rejected);

                // Unlike Resolve, exceptions from reject callbacks are not caught here and
                // propagate to the caller of Reject.
                RejectCallbacks?.Invoke(rejectionMessage);
            }
			return this;
		}

		/// <summary>
		/// Register a callback for when the promise has been successfully resolved.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Promise<T> OnDone(Action<T> Callback)
		{
			lock (this)
			{
				ResolveCallbacks += Callback;
				// The callback is added to the event before the immediate call, so a later Resolve
				// also invokes it.
				if (state == PromiseState.Resolved)
					Callback(Data);
			}
			return this;
		}

		/// <summary>
		/// Register a callback for when the promise has been rejected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Promise<T> OnReject(Action<string> Callback)
		{
			lock (this)
			{
				RejectCallbacks += Callback;
				// A callback registered after rejection gets the stored rejectionMessage
				// immediately and stays registered for any later Reject call.
				if (state == PromiseState.Rejected)
					Callback(rejectionMessage);
			}
			return this;
		}
	}
}
