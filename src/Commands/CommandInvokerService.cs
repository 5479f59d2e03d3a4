/*
 * Keeps two stacks of undoable commands so actions can be stepped back and forth. ExecuteCommand
 * runs a command, empties the redo stack and pushes the command onto the undo stack. Undo calls
 * the top command's Undo and moves it to the redo stack, and Redo does the reverse. Each move
 * raises OnUndo or OnRedo through a virtual Invoke method that a subclass can override.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Commands
{
	public class CommandInvokerService
	{
		private Stack<IUndoableCommand> mUndoStack = new Stack<IUndoableCommand>();
		private Stack<IUndoableCommand> mRedoStack = new Stack<IUndoableCommand>();

		public event EventHandler<CommandEventArgs> OnUndo;
		public event EventHandler<CommandEventArgs> OnRedo;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undo()
		{
			if (mUndoStack.Count == 0)
				return;
			var currentCommand = mUndoStack.Pop();
			currentCommand.Undo();
			// Handlers run after the command is undone but before it reaches the redo stack.
			InvokeUndo(new CommandEventArgs(currentCommand));

			mRedoStack.Push(currentCommand);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Redo()
		{
			if (mRedoStack.Count == 0)
				return;
			var currentCommand = mRedoStack.Pop();
			currentCommand.Redo();
			InvokeRedo(new CommandEventArgs(currentCommand));

			mUndoStack.Push(currentCommand);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void InvokeUndo(CommandEventArgs e)
		{
			OnUndo?.Invoke(this, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void InvokeRedo(CommandEventArgs e)
		{
			OnRedo?.Invoke(this, e);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExecuteCommand(IUndoableCommand command)
		{
			command.Do();
			// A new command discards the redo branch: after A, B, undo B, then C, only C and A can
			// be undone and B can no longer be redone.
			mRedoStack.Clear();
			PushUndo(command);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PushUndo(IUndoableCommand command)
		{
			mUndoStack.Push(command);

			// Caps the undo history at 1000 commands; the loop ends only once SiftDownAndDequeue
			// has brought the count to 1000 or fewer.
			while (mUndoStack.Count > 1000)
				mUndoStack.SiftDownAndDequeue();
		}
	}

	public class CommandEventArgs : EventArgs
	{
		private IUndoableCommand command;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CommandEventArgs(IUndoableCommand command)
		{
			this.command = command;
		}

		public IUndoableCommand Command
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return command; }
		}
	}
}
