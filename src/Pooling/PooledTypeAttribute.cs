using System;

namespace Carbon.Core.Pooling
{
    /// <summary> Notes a type of object that should be pooled by the system </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PooledTypeAttribute : AllocationFreeTypeAttribute
    {
    }
}
