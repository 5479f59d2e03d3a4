/*
 * Result of a state's transition request: a builder for the layer to push when advancing and a
 * builder for the state to activate when retreating. A default value leaves both null, and a null
 * layer builder makes an advance fail.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow
{
    public struct ApplicationLayerTransitionDescriptor
    {
        private ApplicationLayerBuilder mAdvancingLayerBuilder;
        ApplicationLayerStateBuilder mRetreatingStateBuilder;

        public ApplicationLayerBuilder AdvancingLayerBuilder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mAdvancingLayerBuilder;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mAdvancingLayerBuilder = value;
        }

        public ApplicationLayerStateBuilder RetreatingStateBuilder { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mRetreatingStateBuilder; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mRetreatingStateBuilder = value; }
    }
}
