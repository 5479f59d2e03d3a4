/*
 * Tests UpdateRegistry after it is bound into a ServiceContext as the IUpdateRegistry service.
 * Update with no argument runs only objects registered without a group, and Update with a name
 * runs only that group. Deregistered objects stop receiving updates, and updating an unknown group
 * is expected not to throw.
 */
using System.Collections.Generic;
using Carbon.Core.Services;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    [Collection("Console")]
    public class UpdateRegistryTests
    {
        private sealed class Counter : IUpdate
        {
            public int Updates;
            public void Update() => Updates++;
        }

        [Fact]
        public void UpdateRunsTheRegisteredObjectsOfItsContextOnly()
        {
            var context = new ServiceContext();
            var registry = new UpdateRegistry();
            context.AddService<IUpdateRegistry>(registry);
            context.BindAndSetUp();
            Counter first = new Counter(), late = new Counter(), second = new Counter();

            registry.Register(first);
            // Registered under the "late" group, so only Update("late") reaches it.
            registry.Register(late, "late");
            registry.Register(second);
            registry.Update();
            registry.Update();
            registry.Deregister(first);
            registry.Update();
            registry.Update("late");

            // first got the two updates before it was deregistered, second got all three ungrouped
            // updates, and late got only the group update.
            Assert.Equal(2, first.Updates);
            Assert.Equal(3, second.Updates);
            Assert.Equal(1, late.Updates);
            registry.Update("unknown");
        }
    }
}
