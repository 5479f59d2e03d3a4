/*
 * Tests the event library. A synchronous system calls handlers during Post, and an asynchronous
 * system holds events until ProcessPendingEvents and then returns them to their pools. Other tests
 * cover pool warm-up for one assembly, a delegate registry, and trigger lookup by event ID. Ping
 * and Warm are the pooled test events. Ping clears its Value on release, so the asynchronous test
 * can see that a processed event went back to the pool and that the next Make hands it out again.
 */
using System.Collections.Generic;
using Carbon.Core.Events;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public sealed class Ping : ExternalEvent<Ping>
    {
        public int Value;

        /// <summary>
        /// Takes an instance from the pool through Reserve and sets its payload.
        /// </summary>
        public static Ping Make(int value)
        {
            Ping ping = Reserve();
            ping.Value = value;
            return ping;
        }

        /// <summary>
        /// Cloning goes through Make, so the copy also comes from the pool rather than being
        /// constructed.
        /// </summary>
        public override Ping Clone() => Make(Value);

        /// <summary>
        /// Resetting Value on release is how the asynchronous test detects that the posted Ping was
        /// returned to the pool (it reads 0 afterwards).
        /// </summary>
        protected override void OnEventReleased() => Value = 0;
    }

    public sealed class Tick : SynchronousEvent<Tick>
    {
        public static Tick Make() => Reserve();
    }

    public sealed class WarmEntity : Carbon.Core.Entities.EntityType
    {
    }

    public sealed class Warm : ExternalEvent<Warm>
    {
        /// <summary>
        /// Counts every construction in the process; the warm-up test expects exactly 64 after
        /// warm-up, so no other test here should construct a Warm.
        /// </summary>
        public static int Made;

        public Warm() => Made++;

        public override Warm Clone() => new Warm();
    }

    public enum TriggerID
    {
        Start = 3,
        Stop = 5,
    }

    /// <summary>
    /// The collection test sets only EventID and leaves EventIDInt at 0, yet still finds the
    /// trigger under the int 3, the numeric value of TriggerID.Start.
    /// </summary>
    public sealed class Trigger : StatefulEventTriggerBase<TriggerID>, IEventTrigger<TriggerID>
    {
        public TriggerID EventID { get; set; }
        public int EventIDInt { get; set; }
    }

    public class EventTests
    {
        [Fact]
        public void SynchronousSystemDeliversToTheHandlersOfTheEventType()
        {
            var events = new SynchronousEventSystem();
            var seen = new List<string>();
            EventHandler<Ping> first = ping => seen.Add("first " + ping.Value);
            EventHandler<Ping> second = ping => seen.Add("second " + ping.Value);
            events.AddHandler(first);
            events.AddHandler(second);
            Ping ping = Ping.Make(4);

            // Both handlers receive the event in the order they were added; after first is
            // removed, the second Post reaches only second.
            events.Post(ping);
            events.RemoveHandler(first);
            events.Post(ping);
            events.RemoveHandler(second);

            Assert.Equal(new[] { "first 4", "second 4", "second 4" }, seen);
            Assert.False(events.HasHandler(ping));
            // Here the test releases the event itself, unlike the asynchronous test, where
            // processing releases it.
            ping.Release();
        }

        [Fact]
        public void AsynchronousSystemBuffersEventsUntilProcessedThenReleasesThem()
        {
            var events = new AsynchronousEventSystem();
            var seen = new List<int>();
            var received = new List<Ping>();
            int ticks = 0;
            events.AddHandler<Ping>(ping => seen.Add(ping.Value));
            events.AddHandler<Tick>(tick => ticks++);
            // A receiver gets an event only when its filter returns true; the second filter
            // rejects everything, so its Assert.Fail never runs.
            events.RegisterEventReceiver<Ping>(received.Add, evt => evt.EventType == typeof(Ping));
            events.RegisterEventReceiver<Ping>(ping => Assert.Fail("filtered out"), evt => false);

            Ping posted = Ping.Make(3);
            events.Post(posted);
            // Tick is a SynchronousEvent, so its handler runs inside Post even on the asynchronous
            // system, while the Ping stays buffered until processing.
            events.Post(Tick.Make());
            Assert.Empty(seen);
            Assert.Equal(1, ticks);
            events.ProcessPendingEvents();

            Assert.Equal(new[] { 3 }, seen);
            Assert.Same(posted, Assert.Single(received));
            // After processing, the Ping has been released (OnEventReleased set Value to 0) and
            // pooled again, so the next Make returns the same object.
            Assert.Equal(0, posted.Value);
            Assert.Same(posted, Ping.Make(9));
        }

        [Fact]
        public void WarmUpFillsThePoolsOfTheEventTypesInTheEntitysAssembly()
        {
            EventInitializationHelper.WarmUpEvents<WarmEntity>();

            Assert.Equal(64, Warm.Made);
            // Growing the pool to 100 constructs 36 more instances; the later request for 10 is
            // below the current size and constructs none, so Made stays at 100.
            Warm.InitializePool(100);
            Warm.InitializePool(10);
            Assert.Equal(100, Warm.Made);
        }

        [Fact]
        public void DelegateRegistryCallsEachRegistrationInOrder()
        {
            var registry = new EventDelegateRegistry<Ping>();
            var seen = new List<string>();
            EventHandler<Ping> first = ping => seen.Add("first");
            registry.Register(first);
            registry.Register(ping => seen.Add("second"));
            registry.Register(first);
            // Register keeps duplicates, and Deregister removes the earlier "first" entry, leaving
            // second then the later first, hence the expected order.
            registry.Deregister(first);

            ((IEventDelegateRegistry)registry).Post(new Ping());

            Assert.Equal(new[] { "second", "first" }, seen);
        }

        [Fact]
        public void TriggersAreKeyedAndGroupedByEventID()
        {
            var triggers = new EventTriggerCollection<TriggerID, Trigger>();
            var start = new Trigger { EventID = TriggerID.Start, StartEventID = TriggerID.Start, StopEventID = TriggerID.Stop };
            var map = new StatefulEventTriggerMap<TriggerID, Trigger>();

            triggers.Add(start);
            map.AddEntry(start.StartEventID, start);
            map.AddEntry(start.StopEventID, start);
            map.AddEntry(TriggerID.Start, new Trigger());

            Assert.True(triggers.TryGetValue(3, out Trigger found));
            Assert.Same(start, found);
            // The map groups triggers per ID: Start holds both start and the extra trigger, while
            // Stop holds only start.
            Assert.Equal(2, map[TriggerID.Start].Count);
            Assert.Same(start, Assert.Single(map[TriggerID.Stop]));
        }
    }
}
