/*
 * Drives an ApplicationLayerSystem through phase changes by calling Update a set number of times,
 * then checks CurrentPhase, the layer lookups and one ordered log. Each test makes a FlowData as
 * the system's SharedData. StartSystem routes the outbox's phase-change responses and
 * phase-changed events into FlowData.Log, and TestLayer adds its teardowns to the same log. Small
 * scripted states decide what the current layer does when it is entered or ticked. The expected
 * log therefore fixes the order of responses, teardowns and phase changes, not just the final
 * phase.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.AppFlow;
using Carbon.Core.AppFlow.Events;
using Carbon.Core.Events;
using Xunit;

namespace Carbon.Core.Tests.AppFlow
{
    public class ApplicationFlowTests
    {
        /// <summary>
        /// Shared object for every layer of one system. Layer always holds the most recently built
        /// layer, because each TestLayer overwrites it in CreateInitialState, and ParentLayer
        /// returns that same layer.
        /// </summary>
        private sealed class FlowData : ApplicationLayerDataBase
        {
            public ApplicationLayerBase Layer;
            public readonly List<string> Log = new List<string>();
            public override ApplicationLayerBase ParentLayer => Layer;
        }

        private sealed class TestLayer : ApplicationLayerBase
        {
            private readonly ApplicationPhase mPhase;
            private readonly Func<ApplicationLayerState> mInitialState;

            public TestLayer(ApplicationPhase phase, Func<ApplicationLayerState> initialState)
            {
                mPhase = phase;
                mInitialState = initialState;
            }

            public override ApplicationPhase Phase => mPhase;
            public override Type ConcreteType => typeof(TestLayer);

            /// <summary>
            /// Records this layer before its first state exists, so after a phase change data.Layer
            /// already points at the new layer.
            /// </summary>
            protected override ApplicationLayerState CreateInitialState()
            {
                ((FlowData)LayerSystem.SharedData).Layer = this;
                return mInitialState();
            }

            /// <summary>
            /// Logs before the base teardown runs; the tests count these lines to prove that each
            /// layer is torn down exactly once.
            /// </summary>
            protected override void OnTeardown()
            {
                ((FlowData)LayerSystem.SharedData).Log.Add("teardown " + Phase);
                base.OnTeardown();
            }

            /// <summary>
            /// Makes the protected dependency-lost notification callable from a test.
            /// </summary>
            public void LoseDependency() => NotifyLayerDependencyLost();
        }

        private class IdleState : ApplicationLayerState
        {
        }

        // Asks for a phase when entered; builds that phase's layer if allowed.
        private sealed class RequestState : ApplicationLayerState
        {
            private readonly ApplicationPhase mTarget;
            private readonly bool mAllow;

            public RequestState(ApplicationPhase target, bool allow)
            {
                mTarget = target;
                mAllow = allow;
            }

            /// <summary>
            /// The request is posted when the state is entered; the answer comes back on the outbox
            /// as ApplicationPhaseChangeResponseEvent, which StartSystem logs.
            /// </summary>
            protected override void OnEnter() => PostEvent(ApplicationPhaseChangeEvent.GetEvent(mTarget));

            /// <summary>
            /// Refusal only holds for a real phase. The third test expects a request for None to be
            /// answered "True" even though this returns false.
            /// </summary>
            protected override bool CanAdvanceTo(ApplicationPhase proposedLayer) => mAllow;

            protected override void OnTransitionToLayer(ApplicationPhase phase, out ApplicationLayerBuilder advancingLayerBuilder)
            {
                // The new layer starts in IdleState, so it stays in its phase after the switch.
                advancingLayerBuilder = () => new TestLayer(phase, () => new IdleState());
            }
        }

        // Moves to the next state on its first tick.
        private sealed class WaitState : ApplicationLayerState
        {
            private readonly ApplicationLayerState mNext;

            public WaitState(ApplicationLayerState next) => mNext = next;

            /// <summary>
            /// Delays the next state until the first tick that reaches this one, so the request is
            /// not posted while the layer is being built.
            /// </summary>
            protected override void OnTick() => TransitionTo(mNext);
        }

        private sealed class ExitState : ApplicationLayerState
        {
            /// <summary>
            /// Posts the exit request on every tick; after the first one the system has stopped, so
            /// later ticks add nothing to the log.
            /// </summary>
            protected override void OnTick() => PostEvent(ApplicationPhaseExitEvent.GetEvent());
        }

        /// <summary>
        /// Handlers are attached before Start, so the opening "changed None Bootflow" is caught.
        /// The first layer is always Bootflow, with the state that the caller supplies.
        /// </summary>
        private static ApplicationLayerSystem StartSystem(FlowData data, Func<ApplicationLayerState> initialState)
        {
            var system = new ApplicationLayerSystem(4) { SharedData = data };
            var outbox = ((IApplicationComponent)system).Outbox;
            outbox.AddHandler<ApplicationPhaseChangeResponseEvent>(e => data.Log.Add($"response {e.RequestedPhase} {e.RequestAccepted}"));
            outbox.AddHandler<ApplicationPhaseChangedEvent>(e => data.Log.Add($"changed {e.OldPhase} {e.NewPhase}"));
            system.Start(() => new TestLayer(ApplicationPhase.Bootflow, initialState));
            return system;
        }

        [Fact]
        public void AStateOfTheFirstLayerMovesTheApplicationToTheNextLayer()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new WaitState(new RequestState(ApplicationPhase.Hub, true)));

            // Covers the wait, the posted request and the swap of layers.
            for (int i = 0; i < 5; ++i)
                system.Update();

            Assert.Equal(ApplicationPhase.Hub, ((IApplicationLayerSystem)system).CurrentPhase);
            // data.Layer now refers to the Hub layer, which overwrote the Bootflow layer when it
            // built its state.
            Assert.Same(data.Layer, ((IApplicationLayerSystem)system).GetLayerForPhase(ApplicationPhase.Hub));
            Assert.Same(data.Layer, ((IApplicationLayerSystem)system).GetLayerForPhaseTyped<TestLayer>(ApplicationPhase.Hub));
            // TestLayer does not implement IHubLayer, so the typed lookup returns null even though
            // a layer exists for Hub.
            Assert.Null(((IApplicationLayerSystem)system).GetLayerForPhaseTyped<IHubLayer>(ApplicationPhase.Hub));
            Assert.Null(((IApplicationLayerSystem)system).GetLayerForPhase(ApplicationPhase.Bootflow));
            Assert.Equal(typeof(IdleState), data.Layer.CurrentStateType);
            // Accepting the request is answered first. Bootflow is then torn down and the phase
            // passes through None before Hub opens.
            Assert.Equal(new[] { "changed None Bootflow", "response Hub True", "teardown Bootflow", "changed Bootflow None", "changed Bootflow Hub" }, data.Log);

            system.Stop();
            // Stop tears down the open Hub layer as its last logged step.
            Assert.Equal("teardown Hub", data.Log[data.Log.Count - 1]);
        }

        [Fact]
        public void ARequestTheStateRefusesIsAnsweredAsRefusedAndThePhaseStays()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new RequestState(ApplicationPhase.Hub, false));

            for (int i = 0; i < 4; ++i)
                system.Update();

            Assert.Equal(ApplicationPhase.Bootflow, ((IApplicationLayerSystem)system).CurrentPhase);
            // A refused request tears nothing down and raises no phase change.
            Assert.Equal(new[] { "changed None Bootflow", "response Hub False" }, data.Log);
        }

        [Fact]
        public void ARequestForNoPhaseRetreatsFromTheLayerAndTearsItDown()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new RequestState(ApplicationPhase.None, false));

            for (int i = 0; i < 3; ++i)
                system.Update();

            Assert.Equal(ApplicationPhase.None, ((IApplicationLayerSystem)system).CurrentPhase);
            // In contrast to a Hub request, the teardown comes before the response: the layer
            // closes first and the accepted None request is answered afterwards.
            Assert.Equal(new[] { "changed None Bootflow", "teardown Bootflow", "response None True" }, data.Log);
        }

        [Fact]
        public void AFirstLayerThatLosesItsDependencyRetreatsAndIsTornDownOnce()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new IdleState());
            // One tick so that Bootflow is open before its dependency is lost.
            system.Update();

            ((TestLayer)data.Layer).LoseDependency();
            for (int i = 0; i < 3; ++i)
                system.Update();

            // A layer pushed while none is open is watched for its dependency too.
            system.Push(() => new TestLayer(ApplicationPhase.Hub, () => new IdleState()));
            // With no layer open, a pushed Hub layer becomes current and logs "changed None Hub".
            system.Update();
            ((TestLayer)data.Layer).LoseDependency();
            for (int i = 0; i < 3; ++i)
                system.Update();
            system.Stop();

            Assert.Equal(ApplicationPhase.None, ((IApplicationLayerSystem)system).CurrentPhase);
            Assert.Equal(new[] { "changed None Bootflow", "teardown Bootflow", "response None True", "changed None Hub", "teardown Hub", "response None True" }, data.Log);

            // Stopped before the retreat: still torn down once.
            data = new FlowData();
            system = StartSystem(data, () => new IdleState());
            system.Update();
            ((TestLayer)data.Layer).LoseDependency();
            // Stop runs while the retreat is still pending; the log shows one teardown and no
            // response.
            system.Stop();
            Assert.Equal(new[] { "teardown Bootflow" }, data.Log);
        }

        [Fact]
        public void TheInvalidPhaseFollowsTheOtherPhasesSoTheirValuesStay()
        {
            // Keeping Invalid right after the last phase leaves the numeric values of the other
            // phases unchanged.
            Assert.Equal(ApplicationPhase.Simulation + 1, ApplicationPhase.Invalid);
        }

        [Fact]
        public void TheExitEventStopsTheSystemAndTearsTheCurrentLayerDown()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new ExitState());
            bool terminated = false;
            // Set before any tick so that the exit on the first tick is observed.
            system.OnApplicationLayerSystemTerminated += () => terminated = true;

            for (int i = 0; i < 3; ++i)
                system.Update();

            Assert.True(terminated);
            Assert.Equal(ApplicationPhase.None, ((IApplicationLayerSystem)system).CurrentPhase);

            // The caller's own shutdown stops the system again: the closed layer is not torn down twice.
            system.Stop();
            // The exit tears Bootflow down without raising "changed Bootflow None", and the second
            // Stop logs nothing more.
            Assert.Equal(new[] { "changed None Bootflow", "teardown Bootflow" }, data.Log);
        }

        [Fact]
        public void PromisesAreSetUpInOrderAndUndoneWhenTheLayerCloses()
        {
            var data = new FlowData();
            var system = StartSystem(data, () => new WaitState(new RequestState(ApplicationPhase.Hub, true)));
            // data.Layer is still the Bootflow layer here, so both promises belong to it; each
            // callback receives the string passed last.
            data.Layer.PushPromise(arg => data.Log.Add("setup " + arg), arg => data.Log.Add("undo " + arg), "a");
            data.Layer.PushPromise(arg => data.Log.Add("setup " + arg), arg => data.Log.Add("undo " + arg), "b");

            for (int i = 0; i < 7; ++i)
                system.Update();

            Assert.Equal(ApplicationPhase.Hub, ((IApplicationLayerSystem)system).CurrentPhase);
            // Change lines are filtered out of the log. Promises run in the order they were pushed
            // and are undone in reverse order when Bootflow closes for Hub.
            Assert.Equal(new[] { "setup a", "setup b", "undo b", "undo a" }, data.Log.FindAll(line => line.StartsWith("setup") || line.StartsWith("undo")));
        }
    }
}
