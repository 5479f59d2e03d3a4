/*
 * Drives CommandInvokerService with a command that adds or removes its own id in a shared list, so
 * every Do, Undo and Redo shows up as a change to that list. The second test checks that the undo
 * history is capped at the newest thousand commands.
 */
using System.Collections.Generic;
using Carbon.Core.Commands;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class CommandTests
    {
        private sealed class AddCommand : IUndoableCommand
        {
            public readonly int Id;
            private readonly List<int> mTarget;

            public AddCommand(List<int> target, int id)
            {
                mTarget = target;
                Id = id;
            }

            public void Do() => mTarget.Add(Id);
            public void Undo() => mTarget.Remove(Id);
            /// <summary>
            /// Redoing simply repeats the original addition.
            /// </summary>
            public void Redo() => Do();
        }

        [Fact]
        public void ExecuteUndoRedoRunTheCommandAndRaiseTheEvents()
        {
            var target = new List<int>();
            var invoker = new CommandInvokerService();
            var undone = new List<IUndoableCommand>();
            invoker.OnUndo += (sender, args) => undone.Add(args.Command);
            var command = new AddCommand(target, 1);

            invoker.ExecuteCommand(command);
            invoker.Undo();
            Assert.Empty(target);
            invoker.Redo();

            Assert.Equal(new[] { 1 }, target);
            // One Undo raises OnUndo once, with the executed command. The following Redo adds no
            // entry.
            Assert.Same(command, Assert.Single(undone));
        }

        [Fact]
        public void HistoryKeepsTheNewestThousandCommands()
        {
            var target = new List<int>();
            var invoker = new CommandInvokerService();
            // 1001 commands, with ids 0 through 1000.
            for (int i = 0; i <= 1000; i++)
                invoker.ExecuteCommand(new AddCommand(target, i));

            for (int i = 0; i < 1000; i++)
                invoker.Undo();

            // A thousand undos remove ids 1000 down to 1. Command 0 has fallen out of the history,
            // so the extra Undo changes nothing.
            Assert.Equal(new[] { 0 }, target);
            invoker.Undo();
            Assert.Equal(new[] { 0 }, target);
        }
    }
}
