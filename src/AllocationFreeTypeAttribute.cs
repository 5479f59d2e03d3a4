// AllocationFreeTypeAttribute: marks a class whose instances are reused rather than allocated anew.
using System;

namespace Carbon.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AllocationFreeTypeAttribute : Attribute
    {
    }
}
