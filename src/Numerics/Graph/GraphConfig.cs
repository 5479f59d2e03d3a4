/*
 * Graph sizing constants: an expected maximum size and a growth step.
 */
namespace Carbon.Core.Numerics.Graph
{
  public static class GraphConfig
  {
    public const int kExpectedMaxGraphSize = 100;
    public const int kGraphGrowthSize = 25;
  }
}
