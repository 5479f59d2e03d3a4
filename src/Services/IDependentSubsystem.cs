/*
 * Lets a subsystem add its dependents to a ServiceContext.
 */
namespace Carbon.Core.Services
{
	public interface IDependentSubsystem
	{
		void AddSubsystemDependents(ServiceContext context);
	}
}
