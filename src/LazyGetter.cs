using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>
    /// This class allows a value to be retrieved once, and then stored as a weak
    /// reference.  This allows memory to be reclaimed when not needed if nothing
    /// else holds a reference to the object.
    /// </summary>
    /// <typeparam name="T">a class (reference type) type.</typeparam>
    public class LazyGetter<T> : WeakReference where T : class
    {
        public LazyGetter() : base(null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Get()
        {
            return (T)Target;
        }
    }
}
