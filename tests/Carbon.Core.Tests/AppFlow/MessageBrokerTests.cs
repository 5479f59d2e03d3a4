using System.Collections.Generic;
using Carbon.Core.AppFlow;
using Carbon.Core.Events;
using Xunit;

namespace Carbon.Core.Tests.AppFlow
{
    public class MessageBrokerTests
    {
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

            public override void Update() => ProcessReceivedEvents();
        }

        [Fact]
        public void AnEventPublishedOnTheInteriorBusReachesTheExteriorSubscribers()
        {
            var broker = new Broker();
            var received = new List<int>();
            broker.RegisterPublisher<Ping>(new Name("source"));
            broker.RegisterSubscriber<Ping>(new Name("sink"));
            broker.Exterior.AddHandler<Ping>(p => received.Add(p.Value));

            broker.Interior.Post(Ping.Make(7));
            broker.Update();

            Assert.Equal(new[] { 7 }, received);
        }
    }
}
