using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class NormalizeCanonicalizer<TPathSystem> : Canonicalizer<TPathSystem> where TPathSystem : IPathSystem, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string CanonicalizeComponent(string directory, string component)
        {
            return mPathSystem.Normalize(mPathSystem.Combine(directory, component), allowLeadingNavigation: false, strictComponents: false, targetType: component == "" && mPathSystem.IsDirectory(directory) ? TargetType.Directory : TargetType.Default);
        }
    }
}
