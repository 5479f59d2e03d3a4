/*
 * Tests Promise<T>. Resolving runs each OnDone callback with the value, keeps running later
 * callbacks when an earlier one throws, and runs a callback added after resolution at once.
 * Promise.When resolves with the number of promises it waited on and rejects with the first
 * rejection's formatted message.
 */
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class PromiseTests
    {
        [Fact]
        public void WhenResolvesWithTheCountOnceEveryPromiseResolves()
        {
            var promise = new Promise<int>();
            int done = 0;
            promise.OnDone(value => done = value);
            int count = -1;
            // Promise.Resolved is already settled, so When waits only on promise; it then resolves
            // with 2, the count of its inputs.
            Promise.When(promise, Promise.Resolved).OnDone(n => count = n);
            // MoveNext returns true while the promise is pending and false once it has settled, so
            // the promise can be polled as an iterator.
            Assert.True(promise.MoveNext());

            promise.Resolve(7);

            Assert.Equal(7, done);
            Assert.Equal(7, promise.Data);
            Assert.Equal(2, count);
            Assert.False(promise.MoveNext());
            int late = 0;
            promise.OnDone(value => late = value);
            Assert.Equal(7, late);
        }

        [Fact]
        public void ResolveRunsTheLaterCallbacksWhenOneThrows()
        {
            var promise = new Promise<int>();
            int done = 0;
            promise.OnDone(value => throw new System.InvalidOperationException());
            promise.OnDone(value => done = value);

            promise.Resolve(7);

            Assert.Equal(7, done);
        }

        [Fact]
        public void WhenRejectsWithTheFirstRejection()
        {
            var first = new Promise<int>();
            var second = new Promise<string>();
            string message = null;
            var when = Promise.When(first, second);
            when.OnReject(m => message = m);

            // Reject formats its message with the arguments, giving "lost 3"; the later Resolve of
            // first does not undo the rejection of when.
            second.Reject("lost {0}", 3);
            first.Resolve(1);

            Assert.True(when.IsRejected);
            Assert.Equal("lost 3", message);
        }
    }
}
