namespace Carbon.Core.Events
{
  public interface IComponentAttachedEvent<TEntity> where TEntity : Entities.EntityType
  {
    /// <summary>
    /// Which Entity the Component was attached to
    /// </summary>
    Entities.Entity<TEntity> AttachedToEntity { get; }
  }
}
