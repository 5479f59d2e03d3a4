// A short tour of Carbon.Core as a caller uses it: fixed-point maths, paths, config, entities and a two-layer application.
using System;
using System.IO;
using Carbon.Core;
using Carbon.Core.AppFlow;
using Carbon.Core.AppFlow.Events;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Example
{
    public static class Program
    {
        /// <summary>
        /// Shared data handed to every layer; ParentLayer returns whichever layer most recently
        /// built its initial state, because CreateInitialState overwrites Layer each time.
        /// </summary>
        private sealed class AppData : ApplicationLayerDataBase
        {
            public ApplicationLayerBase Layer;
            public override ApplicationLayerBase ParentLayer => Layer;
        }

        private sealed class Layer : ApplicationLayerBase
        {
            private readonly ApplicationPhase mPhase;

            public Layer(ApplicationPhase phase) { mPhase = phase; }

            public override ApplicationPhase Phase => mPhase;
            public override Type ConcreteType => typeof(Layer);

            protected override ApplicationLayerState CreateInitialState()
            {
                ((AppData)LayerSystem.SharedData).Layer = this;
                return new StartState();
            }
        }

        // The boot layer asks for the hub; the state builds the layer of the phase asked for.
        private sealed class StartState : ApplicationLayerState
        {
            protected override void OnEnter()
            {
                // Only the Bootflow layer asks to move on; a Hub layer posts nothing, so the flow
                // settles on Hub.
                if (CommonData.ParentLayer.Phase == ApplicationPhase.Bootflow)
                    PostEvent(ApplicationPhaseChangeEvent.GetEvent(ApplicationPhase.Hub));
            }

            /// <summary>
            /// Accepts any phase, so every posted change is allowed.
            /// </summary>
            protected override bool CanAdvanceTo(ApplicationPhase phase) => true;

            protected override void OnTransitionToLayer(ApplicationPhase phase, out ApplicationLayerBuilder builder)
            {
                // The lambda captures phase and builds the new layer only when the builder is
                // invoked.
                builder = () => new Layer(phase);
            }
        }

        private sealed class Unit : EntityType { }

        /// <summary>
        /// A class, so the component that GetComponent returns is the stored object itself.
        /// </summary>
        private sealed class Health { public int Points; }

        public static void Main()
        {
            string encoded = Base64.Encode("Carbon.Core");
            Console.WriteLine("Base64: " + encoded + " -> " + Base64.Decode(encoded));

            Console.WriteLine("Sqrt(2) in fixed point: " + Carbon.Core.Numerics.Q64.Math.Sqrt(Real.FromInt(2)));

            // The input holds a doubled separator and a '..' step, so the printed name and
            // directory show what MakeNormal made of them.
            var save = Path<HostPathSystem>.MakeNormal("Data//Game/../Saves/a.sav");
            Console.WriteLine("Path: " + save.GetFileName() + " in " + save.GetDirectory());

            var store = new ConfigStore();
            // The INI text is read before the variable exists; GetInt later finds it by the dotted
            // 'section.key' name 'gfx.width'.
            new ConfigINIFileLoader(store).LoadConfig(new StringReader("[gfx]\nwidth=800"));
            store.Register(new ConfigIntVar("gfx", "width", 640, 4096, "Screen width"));
            Console.WriteLine("Config gfx.width: " + store.GetInt("gfx.width"));

            var units = new EntitySystem<Unit>(16);
            // The returned handle is the key for adding and reading this component on any entity
            // of units.
            var health = units.RegisterComponentType<Health>();
            var unit = units.CreateEntity();
            unit.AddComponent(health, new Health { Points = 10 });
            Console.WriteLine("Unit health: " + unit.GetComponent(health).Points);
            units.Shutdown();

            // Layer casts SharedData to AppData, so it must be set before Start.
            var flow = new ApplicationLayerSystem(4) { SharedData = new AppData() };
            flow.Start(() => new Layer(ApplicationPhase.Bootflow));
            // What CurrentPhase reports depends on how far these three updates carry the change
            // from Bootflow to Hub.
            for (int i = 0; i < 3; ++i)
                flow.Update();
            Console.WriteLine("Application phase: " + ((IApplicationLayerSystem)flow).CurrentPhase);
            flow.Stop();
        }
    }
}
