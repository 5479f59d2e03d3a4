/*
 * Tests the routing of events between the interior and exterior AsynchronousEventSystem of an
 * ApplicationComponentMessageBroker. The Broker subclass exposes both buses and only processes
 * received events on Update. A Ping posted on either bus should be handled once on each bus while
 * both a publisher and a subscriber are registered, and should not be forwarded when no subscriber
 * is registered.
 */
using System.Collections.Generic;
using Carbon.Core.AppFlow;
using Carbon.Core.Events;
using Xunit;

namespace Carbon.Core.Tests.AppFlow
{
    public class MessageBrokerTests
    {
        /// <summary>
        /// Make fills a reserved instance. Clone builds a new one through Make, so a copy carries
        /// the same Value.
        /// </summary>
        public sealed class Ping : ExternalEvent<Ping>
        {
            public int Value;

            public static Ping Make(int value)
            {
                Ping ping = Reserve();
                ping.Value = value;
                return ping;
            }

            public override Ping Clone() => Make(Value);
        }

        private sealed class Broker : ApplicationComponentMessageBroker
        {
            public AsynchronousEventSystem Interior => InteriorEventSystem;
            public AsynchronousEventSystem Exterior => ExteriorEventSystem;

            /// <summary>
            /// No other work per tick, so the ticks in the tests only move already received events.
            /// </summary>
            public override void Update() => ProcessReceivedEvents();
        }

        [Fact]
        public void APublishedEventReachesTheOtherBusOnceWithoutEchoing()
        {
            var broker = new Broker();
            var interior = new List<int>();
            var exterior = new List<int>();
            broker.RegisterPublisher<Ping>(new Name("source"));
            broker.RegisterSubscriber<Ping>(new Name("sink"));
            broker.Interior.AddHandler<Ping>(p => interior.Add(p.Value));
            broker.Exterior.AddHandler<Ping>(p => exterior.Add(p.Value));

            broker.Interior.Post(Ping.Make(7));
            // Ping 7 is processed before Ping 8 is posted, so the two values reach each list in
            // posting order.
            broker.Update();
            broker.Exterior.Post(Ping.Make(8));
            // Extra ticks give a forwarded copy the chance to come back; each list still holds
            // each value only once.
            for (int i = 0; i < 3; ++i)
                broker.Update();

            Assert.Equal(new[] { 7, 8 }, interior);
            Assert.Equal(new[] { 7, 8 }, exterior);
        }

        [Fact]
        public void AnEventWithoutSubscribersIsForwardedToNobody()
        {
            var broker = new Broker();
            var exterior = new List<int>();
            broker.RegisterPublisher<Ping>(new Name("source"));
            broker.Exterior.AddHandler<Ping>(p => exterior.Add(p.Value));

            // A lone publisher's event, then one after the only subscriber left.
            broker.Interior.Post(Ping.Make(7));
            // With only a publisher registered, Ping 7 has no subscriber to go to.
            broker.Update();
            broker.RegisterSubscriber<Ping>(new Name("sink"));
            // Registering and then removing the subscriber leaves none for Ping 8.
            broker.UnregisterSubscriber<Ping>(new Name("sink"));
            broker.Interior.Post(Ping.Make(8));
            broker.Update();
            // A second tick lets any forwarded copy arrive before the check.
            broker.Update();

            Assert.Empty(exterior);
        }
    }
}
