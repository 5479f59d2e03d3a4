/*
 * Tests StateMachineBase through a small Machine and a LoggingState that writes enter, exit and
 * tick lines into the shared Data log. The tests pin down when a transition requested by a state
 * takes effect, how the configuration flags decide whether that request is honoured, and the order
 * of the pre- and post-transition events.
 */
using System.Collections.Generic;
using Carbon.Core.StateMachine;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class StateMachineTests
    {
        private sealed class Data
        {
            public readonly List<string> Log = new List<string>();
        }

        private sealed class Machine : StateMachineBase<Machine, Data>
        {
            public Machine(Data data, ConfigurationFlags flags) : base(data, flags)
            {
            }

            /// <summary>
            /// Exposes the protected ForceTransitionTo so the test can force a transition from
            /// outside the machine.
            /// </summary>
            public void Force(IState<Data> state) => ForceTransitionTo(state);
        }

        private sealed class LoggingState : StateBase<Data>
        {
            public string Name;
            public StateBase<Data> Next;
            private int mTicks;

            protected override void OnEnter() => CommonData.Log.Add("enter " + Name);
            protected override void OnExit() => CommonData.Log.Add("exit " + Name);

            protected override void OnTick()
            {
                CommonData.Log.Add("tick " + Name);
                // mTicks advances only when a Next state is set, so a state with a Next requests
                // its transition on its second tick.
                if (Next != null && ++mTicks == 2)
                    TransitionTo(Next);
            }
        }

        [Fact]
        public void StateRequestedTransitionMovesTheMachineOnTheNextTick()
        {
            var data = new Data();
            var b = new LoggingState { Name = "B" };
            var a = new LoggingState { Name = "A", Next = b };
            var machine = new Machine(data, Machine.ConfigurationFlags.AllowsExternalTransitions);
            machine.OnPreStateTransition += (from, to) => data.Log.Add("pre");
            machine.OnPostStateTransition += (from, to) => data.Log.Add("post");

            machine.StartFSM(a);
            machine.Tick();
            machine.Tick();
            machine.Tick();
            Assert.Same(b, machine.CurrentState);
            machine.StopFSM();

            // Tick 1 logs tick A. Tick 2 logs tick A and requests B. Tick 3 first performs the
            // request (exit A, pre, enter B, post) and then ticks B. StopFSM exits B and moves to
            // the idle state, firing pre and post with no enter line.
            Assert.Equal(new[] { "enter A", "tick A", "tick A", "exit A", "pre", "enter B", "post", "tick B", "exit B", "pre", "post" }, data.Log);
            Assert.True(Machine.IsIdleState(machine.CurrentState));
        }

        [Fact]
        public void WithoutExternalTransitionsARequestIsDroppedButAForcedTransitionRuns()
        {
            var data = new Data();
            var b = new LoggingState { Name = "B" };
            var a = new LoggingState { Name = "A", Next = b };
            // Only protected transitions are allowed, so A's TransitionTo request is dropped and A
            // keeps ticking on the third Tick; Force still switches immediately to B.
            var machine = new Machine(data, Machine.ConfigurationFlags.AllowsProtectedTransitions);

            machine.StartFSM(a);
            machine.Tick();
            machine.Tick();
            machine.Tick();
            Assert.Same(a, machine.CurrentState);
            machine.Force(b);

            Assert.Equal(new[] { "enter A", "tick A", "tick A", "tick A", "exit A", "enter B" }, data.Log);
        }
    }
}
