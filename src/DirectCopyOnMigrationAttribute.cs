// DirectCopyOnMigrationAttribute: marks a property whose value is copied as is when data migrates.
using System;

namespace Carbon.Core
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DirectCopyOnMigrationAttribute : Attribute
    {
    }
}
