/*
 * A state machine over application layer states that also moves the simulation and its layers on
 * each transition. Interrupt stops the machine and restarts it at the pause popup while the sim
 * controller is in its Normal state, and otherwise at game loading. During a transition,
 * PreStateTransitionValidator sends the sim controller back to Initializing if the target needs
 * layers that are not active. BindNewState binds the incoming state's game events, and
 * UnbindOldState unbinds the outgoing state's events and exits every layer it required that the
 * new state leaves inactive. The start and stop hooks add trace logging after the base behavior.
 */
using System.Linq;
using Carbon.Core.Collections;
using Carbon.Core.StateMachine;
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow
{
	public class ApplicationLayerStateMachine : StateMachineBase<ApplicationLayerStateMachine, ApplicationLayerDataBase>
	{
		/// <summary>
		/// Explicit cast: throws InvalidCastException if the current state is not an
		/// ApplicationLayerState.
		/// </summary>
		public ApplicationLayerState CurrentApplicationState
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (ApplicationLayerState)CurrentState;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Interrupt()
		{
			StopFSM();
			StartFSM(GetInterruptState());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStarting()
		{
			base.OnStarting();

			Carbon.Core.Logging.Logger.LogTrace("{0}: OnStarting()", Tag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStarted()
		{
			base.OnStarted();

			Carbon.Core.Logging.Logger.LogTrace("{0}: OnStarted()", Tag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStopping()
		{
			base.OnStopping();

			Carbon.Core.Logging.Logger.LogTrace("{0}: OnStopping()", Tag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStopped()
		{
			base.OnStopped();

			Carbon.Core.Logging.Logger.LogTrace("{0}: OnStopped()", Tag);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual ApplicationLayerState GetInterruptState()
		{
			if (Application.SimController.State is Normal)
			{
				return Application.PausePopupState;
			}
			return Application.GameLoadingState;
		}

		#region EventHandling

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreStateTransitionValidator(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
		{
			var set = ApplicationLayerState.ActiveLayerSet;
			var toActiveLayers = ApplicationLayer.Filter((ApplicationLayer)((ApplicationLayerState)to).Data.ActiveLayers);

			// Passes only if every bit of the target's active layers is already set. For example,
			// with set 0110 a target of 0010 passes, while a target of 1010 masks to 0010 and
			// falls through.
			if ((set & toActiveLayers) == toActiveLayers)
			{
				return;
			}

			Application.SimController.ChangeState(SimControllerStates.GetState(SimControllerTags.Initializing));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BindNewState(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
		{
			var state = to as ApplicationLayerState;
			if (state == null)
				return;

			if (state.GameEventBindings != null)
			{
				state.GameEventBindings.Bind();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UnbindOldState(IState<ApplicationLayerDataBase> from, IState<ApplicationLayerDataBase> to)
		{
			var state = from as ApplicationLayerState;
			if (state == null)
				return;

			if (state.GameEventBindings != null)
			{
				state.GameEventBindings.Unbind();
			}

			// With no target state, every layer the old state required counts as disabled. Going
			// from a state requiring A|B to one with only B active disables just A.
			ApplicationLayers toLayers = ApplicationLayer.None;
			if (to != null)
				toLayers = ((ApplicationLayerState)to).Data.ActiveLayers;

			var layersAreDisabled = (state.Required & ~toLayers) & ~ApplicationLayers.None;

			Application.SimController.InterruptLayers(layersAreDisabled);

			Application.ActivityState.ExitLayers(layersAreDisabled);
			Application.SimState.ExitLayers(layersAreDisabled);
		}

		#endregion
	}
}
