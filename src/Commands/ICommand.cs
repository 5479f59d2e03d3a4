namespace Carbon.Core.Commands
{
  /// <summary>
  /// A command that can be undone and applied again (Undone/Redone)
  /// </summary>
  public interface IUndoableCommand : ICommand
  {
    void Undo();

    void Redo();
  }

  public interface ICommand
  {
    void Do();
  }
}
