using Carbon.Core.Collections;

namespace Carbon.Core.Events
{
  public interface IEventTrigger<TEventID> where TEventID : struct, System.IConvertible, System.IFormattable, System.IComparable
  {
    TEventID EventID { get; set; }
    int EventIDInt { get; set; }
  }

  /// <summary>
  /// A stateful event trigger is a odd thing representing an event trigger with
  /// two states. We use this to conveniently handle things like start and stop calls.
  /// </summary>
  /// <typeparam name="TEventID"></typeparam>
  public interface IStatefulEventTrigger<TEventID>
    where TEventID : struct, System.IConvertible, System.IFormattable, System.IComparable
  {
    TEventID StartEventID { get; set; }
    TEventID StopEventID { get; set; }
  }
}
