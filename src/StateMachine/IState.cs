/*
 * A state reports run time and delta time, is entered with shared data, can be exited and ticked,
 * and takes a write-only handler that receives a target state.
 */
using Carbon.Core.Collections;
using System;

namespace Carbon.Core.StateMachine
{
	public delegate void TransitionToHandler<TCommonData> (IState<TCommonData> toState);

	public interface IState
	{
		TimeSpan RunTime { get; }
	}

	public interface IState<TCommonData> : IState
	{
		TransitionToHandler<TCommonData> OnTransitionTo { set; }
		TimeSpan DeltaTime { get; }

		void Enter (TCommonData commonData);
		void Exit ();
		void Tick ();
	}

}
