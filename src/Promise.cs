/*
 * Provides the untyped promise state machine. A promise starts Pending and moves to Resolved or
 * Rejected only through SetState, which updates the state and invokes the state callbacks while
 * holding a lock on the instance. A callback registered after the promise has settled is invoked
 * at once, so late subscribers still see the outcome. The class implements IEnumerator so a
 * coroutine runner keeps yielding while the promise is pending. When combines many promises into
 * one Promise<int> that resolves with the count or rejects with the first rejection message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Carbon.Core
{
	public abstract class Promise : IEnumerator
	{
		/// <summary>
		/// A lootless promise, that has already been resolved.
		/// </summary>
		public static readonly Promise Resolved = new Promise<object>
		{
			state = PromiseState.Resolved,
		};

		/// <summary>
		/// A lootless promise, that has already been rejected.
		/// </summary>
		public static readonly Promise Rejected = new Promise<object>
		{
			state = PromiseState.Rejected,
		};


		/// <summary>
		/// The static Resolved and Rejected instances set this field in their initializers, so they
		/// never pass through SetState and never fire callbacks on creation.
		/// </summary>
		protected PromiseState state = PromiseState.Pending;

		/// <summary>
		/// This is a multicast delegate that is never cleared after it fires. Every later SetState
		/// call invokes all registered callbacks again.
		/// </summary>
		private Action<PromiseState> stateChangeCallbacks = null;

		protected string description = "";

		/// <summary>
		/// If this promise has been rejected, this has the rejection message. Otherwise, this is null.
		/// </summary>
		protected string rejectionMessage = null;

		/// <summary>
		/// Invoked when this promise's state changes to Resolved or Rejected.
		/// </summary>
		public event Action<PromiseState> StateChangeCallbacks
		{
			// Routing add through OnStateChange means that subscribing with += to a promise that
			// has already settled also runs the handler immediately.
			add => OnStateChange(value);
			remove => stateChangeCallbacks -= value;
		}

		/// <summary>
		/// Get the current state of this promise (Pending, Resolved or Rejected).
		/// </summary>
		public PromiseState State => state;

		/// <summary>
		/// An optional description of what this promise is doing. Useful for debugging.
		/// </summary>
		public string Description => description;

		/// <summary>
		/// If this promise has been rejected, this has the rejection message. Otherwise, this is null.
		/// </summary>
		public string RejectionMessage => rejectionMessage;

		/// <summary>
		/// Checks if state == Pending.
		/// </summary>
		public bool IsPending => state == PromiseState.Pending;

		/// <summary>
		/// Checks if state == Resolved.
		/// </summary>
		public bool IsResolved => state == PromiseState.Resolved;

		/// <summary>
		/// Checks if state == Rejected.
		/// </summary>
		public bool IsRejected => state == PromiseState.Rejected;

		/// <summary>
		/// Register a calback for when the state of this promise changes to Resolved or Rejected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnStateChange(Action<PromiseState> Callback)
		{
			// OnStateChange and SetState take the same lock. A callback is therefore either
			// registered before the state changes, and then invoked by SetState, or it sees a
			// settled state and runs here. It is never skipped by both.
			lock (this)
			{
				stateChangeCallbacks += Callback;
				if (state != PromiseState.Pending)
					Callback(state);
			}
		}

		/// <summary>
		/// Set the state of this promise.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SetState(PromiseState newState)
		{
			// Callbacks run while this lock is held. Monitor locks are reentrant, so a callback on
			// the same thread can register further callbacks or change the state again.
			lock (this)
			{
				state = newState;
				if (stateChangeCallbacks != null)
					stateChangeCallbacks(state);
			}
		}

		/// <summary>
		/// Part of IEnumerator interface, useful if you want to yield this promise to wait for another coroutine to finish.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool MoveNext()
		{
			// Returns true while Pending, so a coroutine that yields this promise waits until it
			// settles. Current stays null unless a subclass sets it.
			return state == PromiseState.Pending;
		}

		/// <summary>
		/// Part of IEnumerator interface, useful if you want to yield this promise to wait for another coroutine to finish.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Part of IEnumerator interface, useful if you want to yield this promise to wait for another coroutine to finish.
		/// </summary>
		public object Current
		{
			get;
			protected set;
		}

		/// <summary>
		/// Create a lootless Promise, which will wait for all specified promises to be resolved.
		/// </summary>
		/// <returns>Promise that will be resolved once all promises are resolved. If any individual promise is rejected, this one will also be rejected.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Promise<int> When(List<Promise> list)
		{
			return When(null, list);
		}

		/// <summary>
		/// Create a lootless Promise, which will wait for all specified promises to be resolved.
		/// </summary>
		/// <returns>Promise that will be resolved once all promises are resolved. If any individual promise is rejected, this one will also be rejected.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Promise<int> When(string description, List<Promise> list)
		{
			// The list is copied to an array so the params overload can capture a fixed length.
			var proms = list.ToArray();
			return When(description, proms);
		}

		/// <summary>
		/// Create a lootless Promise, which will wait for all specified promises to be resolved.
		/// </summary>
		/// <returns>Promise that will be resolved once all promises are resolved.
		/// 	If any individual promise is rejected, this one will also be rejected.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Promise<int> When(params Promise[] proms)
		{
			return When(null, proms);
		}

		/// <summary>
		/// Create a lootless Promise, which will wait for all specified promises to be resolved.
		/// </summary>
		/// <returns>Promise that will be resolved once all promises are resolved.
		/// 	If any individual promise is rejected, this one will also be rejected.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Promise<int> When(string description, params Promise[] proms)
		{
			Promise<int> whenPromise = new Promise<int>();
			whenPromise.description = description;

			var count = proms.Length;
			// With no promises to wait on, the combined promise resolves at once with 0.
			if (count == 0)    // Nothing to wait on
			{
				whenPromise.Resolve(0);
			}
			else
			{
				foreach (var p in proms)
				{
					// If p has already settled, OnStateChange runs this handler immediately, so
					// the loop itself can settle whenPromise. With three promises that all
					// resolve, count goes 3, 2, 1, 0 and whenPromise resolves with 3. If the
					// second one rejects, whenPromise is rejected with that message. Later
					// outcomes only decrement count, and the Pending checks stop any further
					// change.
					p.OnStateChange((state) =>
					{
						if (p.IsRejected && whenPromise.State == PromiseState.Pending)
						{
							whenPromise.Reject(p.RejectionMessage);
						}
						else
						{
							if (Interlocked.Decrement(ref count) == 0 && whenPromise.State == PromiseState.Pending)
							{
								whenPromise.Resolve(proms.Length);
							}
						}
					});
				}
			}

			return whenPromise;
		}
	}
}
