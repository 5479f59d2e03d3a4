// DiagnosticsBag: a named diagnostics scope; the Noop bag records nothing.
using System;

namespace Carbon.Core
{
    public class DiagnosticsBag : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Carbon.Core.Diagnostics
{
    public static class Noop
    {
        public static DiagnosticsBag NewBag(string name, int minLevel, int maxLevel, TimeSpan threshold)
        {
            return new DiagnosticsBag();
        }
    }
}
