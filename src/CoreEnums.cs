/*
 * Small shared enums of the core library, plus a delegate that copies properties from a source
 * object to a destination of the same type.
 */
namespace Carbon.Core
{
  public enum EqualityCheckType
  {
    Any,
    All,
    None
  }

  /// <summary>
  /// Backed by ushort, so each modification value takes two bytes.
  /// </summary>
  public enum GridCellModification : ushort
  {
    Neutral,
    BlockFullCell,
    BlockMaxCorner,
    BlockMaxMinCorner,
    BlockMinCorner,
    BlockMinMaxCorner
  }

  public enum HandlerPriority
  {
    AbilityInput,
    BandBoxInput,
    Hotkeys,
    Camera,
    UnitInteraction
  }

  public enum IPAddressClass
  {
    Unknown,
    ClassA,
    ClassB,
    ClassC
  }

  public enum ModificationOperation
  {
    Add,
    Remove
  }

  public enum PromiseState
  {
    Pending,
    Resolved,
    Rejected
  }

  public delegate void PropertyCopyDelegate<T>(T source, T destination);
}
