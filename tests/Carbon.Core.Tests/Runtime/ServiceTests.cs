/*
 * Tests ServiceContext. BindAndSetUp sets up each service, binds every IUse consumer to its
 * service before setting that consumer up, and then calls PostSetUp. TearDownAndUnbind runs these
 * steps in reverse. All Part subclasses write to one shared log, so each test asserts the exact
 * sequence of lifecycle calls. The tests cover dependents added before setup, during a service's
 * SetUp, by a subsystem, and through a child context that follows its parent.
 */
using System.Collections.Generic;
using Carbon.Core.Services;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class ServiceTests
    {
        public interface IFoo
        {
        }

        /// <summary>
        /// Writes "setup" and "teardown" lines tagged with its name; SetUp is virtual so Spawner
        /// can add a service partway through setup.
        /// </summary>
        private class Part : ISetUp
        {
            public readonly List<string> Log;
            public readonly string Name;

            public Part(List<string> log, string name)
            {
                Log = log;
                Name = name;
            }

            public virtual void SetUp() => Log.Add("setup " + Name);
            public void TearDown() => Log.Add("teardown " + Name);
        }

        private sealed class Foo : Part, IFoo, IPostSetUp
        {
            public Foo(List<string> log) : base(log, "Foo") { }
            public void PostSetUp() => Log.Add("post Foo");
            public void PreTearDown() => Log.Add("pre Foo");
        }

        private sealed class User : Part, IUse<IFoo>
        {
            public IFoo Foo;
            public User(List<string> log, string name) : base(log, name) { }
            public void Bind(IFoo service) { Foo = service; Log.Add("bind " + Name); }
            /// <summary>
            /// Clearing Foo on unbind lets tests assert that the unbind step actually ran.
            /// </summary>
            public void Unbind(IFoo service) { Foo = null; Log.Add("unbind " + Name); }
        }

        private sealed class Spawner : Part, IDependentSubsystem
        {
            public ServiceContext Context;
            public object Added;
            public Spawner(List<string> log) : base(log, "Spawner") { }
            /// <summary>
            /// Adds a service while the context is already setting up, so the test checks that late
            /// additions are still set up, and only once.
            /// </summary>
            public override void SetUp() { base.SetUp(); Context.AddService(Added); }
            public void AddSubsystemDependents(ServiceContext context) => context.AddSubsystemDependent(new User(Log, "Sub"));
        }

        [Fact]
        public void BindAndSetUpBindsSetsUpThenPostSetsUpAndTearDownReverses()
        {
            var log = new List<string>();
            var context = new ServiceContext();
            var foo = new Foo(log);
            var user = new User(log, "User");
            context.AddService<IFoo>(foo);
            context.AddService(user);

            context.BindAndSetUp();
            Assert.Same(foo, context.GetService<IFoo>());
            Assert.Same(foo, user.Foo);
            context.TearDownAndUnbind();

            // Foo is set up before User is bound to it, and post Foo comes after every SetUp;
            // teardown starts with pre Foo, then User is torn down and unbound, and Foo goes last.
            Assert.Equal(new[] { "setup Foo", "bind User", "setup User", "post Foo", "pre Foo", "teardown User", "unbind User", "teardown Foo" }, log);
            Assert.Null(user.Foo);
        }

        [Fact]
        public void DependentsAddedEarlyLateOrBySubsystemsAreSetUpOnce()
        {
            var log = new List<string>();
            var context = new ServiceContext();
            var spawner = new Spawner(log) { Context = context, Added = new Part(log, "Late") };
            context.AddService<IFoo>(new Foo(log));
            context.AddDependent(new User(log, "Early"));
            context.AddService(spawner);

            context.BindAndSetUp();

            // Early is bound and set up after Foo because it uses IFoo; Late, added in Spawner's
            // SetUp, and Sub, added by AddSubsystemDependents, follow Spawner, and each appears
            // exactly once.
            Assert.Equal(new[] { "setup Foo", "bind Early", "setup Early", "setup Spawner", "setup Late", "bind Sub", "setup Sub", "post Foo" }, log);
        }

        [Fact]
        public void ChildContextsBindToTheParentsServicesAndFollowItsLifetime()
        {
            var log = new List<string>();
            var parent = new ServiceContext();
            var child = new ServiceContext();
            var user = new User(log, "Child");
            parent.AddService<IFoo>(new Foo(log));
            child.AddService(user);
            // Registers the child so that the parent's BindAndSetUp and TearDownAndUnbind also
            // drive the child's services.
            parent.AddSubsystemChildContext(child);

            parent.BindAndSetUp();
            Assert.NotNull(user.Foo);
            Assert.Same(user.Foo, child.GetService<IFoo>());
            parent.TearDownAndUnbind();

            // With a child context, the child is torn down and unbound before the parent's pre
            // Foo, unlike the single-context order in the first test.
            Assert.Equal(new[] { "setup Foo", "bind Child", "setup Child", "post Foo", "teardown Child", "unbind Child", "pre Foo", "teardown Foo" }, log);
            Assert.Null(user.Foo);
            Assert.Same(user, child.GetService<User>());
            // Passing false makes GetService return null for an unregistered type; the default
            // overload throws instead.
            Assert.Null(child.GetService<ServiceTests>(false));
            Assert.ThrowsAny<System.Exception>(() => child.GetService<ServiceTests>());
        }
    }
}
