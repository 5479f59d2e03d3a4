/*
 * Tags a property whose values name transforms of an asset (bone names, bone mappings), for the tools that look
 * them up. It carries no data.
 */
using System;

namespace Carbon.Core.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AssetTransformLookupAttribute : Attribute
    {
    }
}
