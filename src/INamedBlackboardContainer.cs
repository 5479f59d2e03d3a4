// INamedBlackboardContainer: a container whose values are read by name, as a property path's "[name]" reads them.
namespace Carbon.Core
{
    public interface INamedBlackboardContainer
    {
        object this[string name] { get; }
    }
}
