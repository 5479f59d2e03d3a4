/*
 * Maps a key of type T1 to a delegate that builds a T2 from a BinaryStreamReader, so a subclass
 * can register one constructor per key and later deserialize by key. Registration, removal and
 * construction all use one dictionary, and lookups for unregistered keys return null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;

namespace Carbon.Core
{
    public abstract class DeserializationFactory<T1, T2> where T1 : IComparable where T2 : class
    {
        private readonly Dictionary<T1, ConstructItemHandler> mDeserializationHandlers = new Dictionary<T1, ConstructItemHandler>();

        public delegate T2 ConstructItemHandler( BinaryStreamReader reader );
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsFactoryRegistered( T1 forType )
        {
            return( mDeserializationHandlers.ContainsKey( forType ) );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RegisterFactory( T1 forType, ConstructItemHandler deserialization )
        {
            // A second registration for the same key is refused with false, and the handler
            // already stored is kept.
            if( IsFactoryRegistered( forType ) )
            {
                return false;
            }
            else
            {
                mDeserializationHandlers.Add( forType, deserialization );
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeregisterFactory( T1 forType, ConstructItemHandler deserialization )
        {
            if( IsFactoryRegistered( forType ) )
            {
                mDeserializationHandlers.Remove( forType );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeregisterAllFactories()
        {
            mDeserializationHandlers.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T2 ConstructItem( T1 forType, BinaryStreamReader reader )
        {
            if( IsFactoryRegistered( forType ) )
            {
                // The reader is passed on unchanged, so the handler reads from its current
                // position; how far it advances is up to the handler, and any exception it throws
                // reaches the caller.
                return mDeserializationHandlers[forType]( reader );
            }
            else
            {
                return null;
            }
        }
    }
}
