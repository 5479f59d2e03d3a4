/*
 * A serializable message made of a version, a command string and an argument string, routed by
 * receivers and wrapped in event args for handlers that take a sender.
 */
namespace Carbon.Core
{
  public interface IMessageBusReceiver
  {
    void RouteCommand(MessageData message);
  }

  [System.Serializable]
  public class MessageData
  {
    private const string kNoArgs = "";

    public int Version;
    public string Command;
    public string Args;
  }

  public class MessageEventArgs
  {
    public readonly MessageData Message;

    public MessageEventArgs(MessageData message)
    {
      Message = message;
    }
  }

  public delegate void MessageEventHandler(object sender, MessageEventArgs args);
}
