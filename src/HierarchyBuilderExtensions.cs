/*
 * Pairs IHierarchyBuilder Begin and End calls through a disposable token, so a using block closes
 * the section that it opened.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>Extension methods for opening scoped sections on hierarchy builders.</summary>
    public static class HierarchyBuilderExtensions
    {
        /// <summary>Opens a section that is closed again when the returned token is disposed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HierarchySectionToken<TRecord> Section<TRecord>(this IHierarchyBuilder<TRecord> builder, string sectionName)
        {
            // Begin runs at once, while the matching End waits until the token is disposed, so
            // nested using blocks close sections in reverse order of opening.
            builder.Begin(sectionName);
            return new HierarchySectionToken<TRecord>(builder, sectionName);
        }

        public struct HierarchySectionToken<TRecord> : IDisposable
        {
            private readonly IHierarchyBuilder<TRecord> Owner;
            private readonly string SectionName;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal HierarchySectionToken(IHierarchyBuilder<TRecord> owner, string sectionName)
            {
                Owner = owner;
                SectionName = sectionName;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // The null check makes Dispose on a default token do nothing. No disposed flag is
                // kept, so disposing the token or any copy of it a second time calls End again
                // with the same name.
                Owner?.End(SectionName);
            }
        }
    }
}
