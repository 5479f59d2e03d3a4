namespace Carbon.Core.Pathfinding
{
  /// <summary>
  /// A <see cref="ushort"/> -size enum. It describes whether or not a node has been
  /// "probed" -- which indicates if the node's tri-formation with neighbours
  /// has been tested.
  /// </summary>
  public enum NeighbourGapProbeState : ushort
  {
    Unprobed = 0,
    Probed = 1
  }
}
