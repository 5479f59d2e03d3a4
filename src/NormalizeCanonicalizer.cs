/*
 * Canonicalizes without touching the disk: each new component is joined to its parent's canonical
 * path and normalized by the path system, with leading navigation disallowed.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class NormalizeCanonicalizer<TPathSystem> : Canonicalizer<TPathSystem> where TPathSystem : IPathSystem, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NormalizeCanonicalizer() : base(Path<TPathSystem>.System as PathSystemBase)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string CanonicalizeComponent(string directory, string component)
        {
            // An empty component under a directory path keeps the Directory target type, so the
            // result stays a directory path.
            return mPathSystem.Normalize(directory.Length == 0 ? component : mPathSystem.Combine(directory, component), allowLeadingNavigation: false, strictComponents: false, targetType: component == "" && mPathSystem.IsDirectory(directory) ? TargetType.Directory : TargetType.Default);
        }
    }
}
