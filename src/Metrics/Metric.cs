/*
 * Named measurement with abstract averages and all-time stats; Tick is internal, so only code
 * inside this assembly can advance it.
 */
namespace Carbon.Core.Metrics
{
  public abstract class Metric
  {
    #region API

    public readonly string Name;

    protected Metric(string name)
    {
      Name = name;
    }

    public abstract int CurrentAverage { get; }
    public abstract int WeightedAverage { get; }
    public abstract MetricStats AllTime { get; }

    public abstract void Reset();
    #endregion

    #region Target Hooks

    abstract internal void Tick();

    #endregion
  }
}
