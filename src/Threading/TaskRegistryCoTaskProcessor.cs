/*
 * A co-task processor that keeps a reference to a co-task registry.
 */
namespace Carbon.Core.Threading
{
    public class TaskRegistryCoTaskProcessor : CoTaskProcessorBase
    {
        private readonly ICoTaskRegistry mTaskRegistry;
    }
}
