// The "Console" test collection: its classes capture or switch the shared console and trace
// output, so xunit runs them with no other test class in parallel.
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }
}
