/*
 * Answers one raycast request with one raycast result.
 */
namespace Carbon.Core.Pathfinding
{
  public interface IRaycaster
  {
    RaycastResult Raycast(RaycastRequest request);
  }
}
