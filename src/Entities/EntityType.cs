/*
 * Base of each entity kind: a subclass names one kind, and is the TEntity of its EntitySystem,
 * its Entity handles, ComponentIDs and log, whose file is named after it.
 */
namespace Carbon.Core.Entities
{
	public abstract class EntityType
	{
	}
}
