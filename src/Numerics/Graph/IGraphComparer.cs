/*
 * Compares two vertices and returns a boolean result for the pair.
 */
namespace Carbon.Core.Numerics.Graph
{
  public interface IGraphComparer<TVertexType>
  {
    bool Compare(TVertexType fromVertex, TVertexType toVertex);
  } 
}
