/*
 * Enums and plain data records for bone binding, camera lenses, orientation, height maps and
 * spline sampling.
 */
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
  public enum BindableBones
  {
    HorizontalPivot,
    VerticalPivot,
    EndPoint
  }

  public enum BindableSkeletons
  {
    Root,
    Chassis,
    PrimaryFire,
    SecondaryFire,
    PrimaryAbility,
    SecondaryAbility,
    EntryPoint
  }

  public enum CameraLensType
  {
    Wide,
    Normal,
    Tele
  }

  public enum OrientationType
  {
    RelativeToBone,
    Fixed
  }

  /// <summary>
  /// Height samples stored as bytes on a GridWidth by GridLength grid, alongside XY bounds and
  /// minimum and maximum heights.
  /// </summary>
  public interface HeightMapAttributes
  {
    byte[] HeightMap { get; }
    int GridWidth { get; }
    int GridLength { get; }
    Vector2 MinBounds { get; }
    Vector2 MaxBounds { get; }
    Real MinHeight { get; }
    Real MaxHeight { get; }
  }

  public struct ParametrizedSplinePoint
  {
    public Vector3 Point;
    public Real SplineLength;
  }

  public struct SplineSubsegmentPointInfo
  {
    public Real Time;
    public Vector3 Point;
    public Real SubsegmentLength;
  }

  public class SkeletonInfo
  {
    /// <summary>
    /// Because the field is readonly, the dictionary reference cannot be replaced, but its contents
    /// can still change.
    /// </summary>
    public readonly Dictionary<BindableBones, Collection<BoneInfo>> BoneInfoCollection;
  }
}
