// IMeasureablePool: the marker interface that StackPool and PoolManager carry.
namespace Carbon.Core.Pooling
{
  /// <summary>
  /// Marks a pool whose usage can be measured.
  /// </summary>
  public interface IMeasureablePool
  {
  }
}
