/*
 * Checks that PoolManager, built from a configuration that names the pooled type by assembly name
 * and full type name, returns that same configuration after SetUp. It also checks that a released
 * Widget is handed out again on the next reservation.
 */
using Carbon.Core.Pooling;
using Xunit;

namespace Carbon.Core.Tests.Collections
{
    public class PoolManagerTests
    {
        public sealed class Widget : IReleasable
        {
            public void Release() { }
        }

        [Fact]
        public void PoolManagerReservesAndReleasesThroughTheConfiguredPool()
        {
            var type = typeof(Widget);
            var config = new PoolConfiguration { TypeDescriptor = new TypeDescriptor(type.Assembly.GetName().Name, type.FullName), PoolSize = 12 };
            var manager = new PoolManager(new[] { config });
            manager.SetUp();
            Assert.Same(config, manager.GetPoolConfig<Widget>());
            var widget = manager.ReserveObject<Widget>();
            manager.ReleaseObject(widget);
            // The same instance comes back, so ReleaseObject returns the widget to the pool
            // instead of dropping it.
            Assert.Same(widget, manager.ReserveObject<Widget>());
            manager.TearDown();
        }
    }
}
