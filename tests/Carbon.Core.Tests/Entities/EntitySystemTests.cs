/*
 * Checks EntitySystem. Component types are registered to obtain typed IDs, and entities are
 * created, given components, queried and destroyed. A destroyed entity's index is reused with a
 * new generation, so old handles become invalid. Each test uses its own EntityType subclass as the
 * generic argument and calls Shutdown at its end, and the last test reads the CSV log written for
 * each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Xunit;

namespace Carbon.Core.Tests.Entities
{
    public class EntitySystemTests
    {
        public class Unit : EntityType { }
        public class QueryUnit : EntityType { }
        public class LogUnit : EntityType { }
        public class Position { public int X; }
        public class Health { }

        [Fact]
        public void ComponentsAreAddedReadRemovedAndDestroyedEntitiesLoseTheirSlot()
        {
            var system = new EntitySystem<Unit>(4);
            try
            {
                var pos = system.RegisterComponentType<Position>();
                var hp = system.RegisterComponentType<Health>();
                // A registered ID differs from the None value.
                Assert.NotEqual(ComponentID<Unit, Position>.None, pos);

                var e = system.CreateEntity();
                var p = new Position();
                e.AddComponent(pos, p);
                Assert.Same(p, e.GetComponent(pos));
                Assert.True(e.HasComponent(pos));
                Assert.False(e.HasComponent(hp));
                // A component the entity lacks reads as null rather than throwing.
                Assert.Null(e.GetComponent(hp));
                e.RemoveComponent(pos);
                Assert.False(e.HasComponent(pos));
                Assert.Null(e.GetComponentNoAffinityCheck(pos));

                e.AddComponent(pos, p);
                system.DestroyEntity(e);
                // After destruction the old handle reports invalid.
                Assert.False(e.IsValid());
                var f = system.CreateEntity();
                // The next CreateEntity reuses the freed index with a different generation, and it
                // starts with no components even though e had a Position.
                Assert.Equal(e.Index, f.Index);
                Assert.NotEqual(e.Generation, f.Generation);
                Assert.Null(f.GetComponent(pos));
                // Destroying through the stale handle again leaves f, which now owns the slot,
                // valid.
                system.DestroyEntity(e);
                Assert.True(f.IsValid());
                // A default handle is never valid.
                Assert.False(default(Entity<Unit>).IsValid());

                // Reference converts back to an Entity equal to f.
                Entity<Unit> fromReference = f.Reference;
                Assert.Equal(f, fromReference);
                var before = new Collection<Entity<Unit>>();
                before.Add(e);
                var after = new Collection<Entity<Unit>>();
                after.Add(f);
                // The two entities share an index but differ in generation, and their one-entity
                // collections give different checksums.
                Assert.NotEqual(EntityExtensions.GetChecksum(before), EntityExtensions.GetChecksum(after));
            }
            finally
            {
                system.Shutdown();
            }
        }

        [Fact]
        public void QueriesMatchHasAndHasNotAndComponentsIterate()
        {
            var system = new EntitySystem<QueryUnit>(8);
            try
            {
                var pos = system.RegisterComponentType<Position>();
                var hp = system.RegisterComponentType<Health>();
                var gone = system.CreateEntity();
                var a = system.CreateEntity();
                var b = system.CreateEntity();
                var c = system.CreateEntity();
                gone.AddComponent(pos, new Position());
                a.AddComponent(pos, new Position());
                var bPos = new Position();
                var bHp = new Health();
                b.AddComponent(hp, bHp);
                b.AddComponent(pos, bPos);
                c.AddComponent(hp, new Health());
                // The destroyed entity had a Position, but it no longer appears in queries.
                system.DestroyEntity(gone);

                var found = new List<Entity<QueryUnit>>();
                // Has and HasNot combine, so Position without Health matches only a.
                foreach (var x in system.Query().Has(pos).HasNot(hp))
                {
                    found.Add(x);
                }
                Assert.Equal(new[] { a }, found);

                found.Clear();
                system.Query().Has(hp).Do(x => found.Add(x));
                // Do visits matches in creation order, b before c.
                Assert.Equal(new[] { b, c }, found);

                var components = new List<object>();
                var iterator = b.GetComponents();
                while (iterator.MoveNext())
                {
                    components.Add(iterator.Current);
                }
                // Components come out as Position then Health, although b received Health first.
                Assert.Equal(new object[] { bPos, bHp }, components);
            }
            finally
            {
                system.Shutdown();
            }
        }

        [Fact]
        public void TheLogWritesARowPerChangeUnderTheDefaultPathWithAMatchingHeader()
        {
            string path = EntitySystemLogHelper.GetDefaultPath("ECSLog_" + nameof(LogUnit) + ".csv");
            // Removes any earlier log so the file holds only this run's rows.
            File.Delete(path);
            var system = new EntitySystem<LogUnit>(2);
            var pos = system.RegisterComponentType<Position>();
            var e = system.CreateEntity();
            e.AddComponent(pos, new Position());
            e.RemoveComponent(pos);
            system.DestroyEntity(e);
            system.Shutdown();

            // The file is read only after Shutdown.
            string[] lines = File.ReadAllLines(path);
            var actions = new List<string>();
            foreach (var line in lines)
            {
                // Column 1 holds the action name, and row 0 is the header, whose column 1 reads
                // Action.
                actions.Add(line.Split(',')[1]);
            }
            Assert.Equal(new[] { "Action", "AddComponentType", "CreateEntity", "AddComponent", "RemoveComponent", "DestroyEntity" }, actions);
            // The AddComponent row has as many columns as the header.
            Assert.Equal(lines[3].Split(',').Length, lines[0].Split(',').Length);
            Assert.StartsWith("01", lines[3].Split(',')[6]);
        }
    }
}
