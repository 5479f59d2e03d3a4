/*
 * Base for the data a layer stores. Subclasses name the owning layer, and CastAs gives typed
 * access through a direct cast, which throws InvalidCastException when the type doesn't match.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.AppFlow
{
    /// <summary>
    /// Base type to store application layer data.
    /// </summary>
    public abstract class ApplicationLayerDataBase
    {
        public abstract ApplicationLayerBase ParentLayer { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TConcreteData CastAs<TConcreteData>() where TConcreteData : ApplicationLayerDataBase
        {
            return (TConcreteData)this;
        }
    }
}
