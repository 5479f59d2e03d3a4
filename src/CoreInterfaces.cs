/*
 * Small contracts used across the core library: a clock, a grid cell filter, a hierarchy builder,
 * IMGUI registration, naming, raw-data access, reset, scoped tracing, validation and a subsystem
 * error type.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Grid;

namespace Carbon.Core
{
  public interface IClock
  {
    void StartClock();
    long GetElapsedTimeSinceStart();
    double GetHighPrecisionMSElapsedTimeSinceStart();
  }

  public interface IGridCellFilter
  {
    bool Filter(GridCellID cell);
  }

  /// <summary>
  /// Enumerating the builder yields HierarchyNode records that wrap TRecord.
  /// </summary>
  public interface IHierarchyBuilder<TRecord> : IEnumerable<HierarchyNode<TRecord>>
  {
    void Begin(string sectionName);
    void End(string sectionName);
    TRecord Current { get; }
    void Clear();
  }

  public interface IIMGUIObject
  {
    void OnGUI();
  }

  public interface IIMGUIService
  {
    void Register(IIMGUIObject imGuiObject);
    void Deregister(IIMGUIObject imGuiObject);
  }

  public interface INamed
  {
    string Name { get; }
    void InitializeName(string name);
  }

  public interface IRawData<T>
  {
    T[] GetRawData();
  }

  public interface IResettable
  {
    void Reset();
  }

  /// <summary>
  /// Extends IDisposable, so a using block can bound the object's lifetime; Trace takes zero to
  /// four generic format arguments.
  /// </summary>
  public interface IScopedTraceObject : IDisposable
  {
    void Trace(string message);
    void Trace<T1>(string format, T1 t1);
    void Trace<T1, T2>(string format, T1 t1, T2 t2);
    void Trace<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3);
    void Trace<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4);
  }

  public abstract class ValidatorBase
  {
    /// <summary>
    /// Returns each finding as a pair of two strings.
    /// </summary>
    public abstract IEnumerable<(string, string)> Validate(object context, object obj);
  }

  public class SubsystemException : Exception
  {
    public enum SubsystemError
    {
      AlreadyInitialized,
      NotInitialized
    }

    public readonly SubsystemError ErrorType;
    public object Subsystem;
  }
}
