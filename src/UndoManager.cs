/*
 * Offers an undo service through one eagerly created static AndroidUndoManager. Callers hand it
 * transactions that pair an undo action with a commit action and carry a count of removed items.
 */
using Music.D;
using System;

namespace Music
{
    public abstract class UndoManager
    {
        public abstract void CreateTransaction(UndoTransaction transaction);

        public static UndoManager Instance { get; } = new AndroidUndoManager();

        protected UndoManager() { }

        public class UndoTransaction
        {
            readonly Action undoAction;
            readonly Action commitAction;

            /// <summary>
            /// The redo argument is what Commit runs; a null action makes Undo or Commit do
            /// nothing.
            /// </summary>
            public UndoTransaction(int removeCount, Action undo, Action redo)
            {
                RemoveCount = removeCount;
                this.undoAction = undo;
                this.commitAction = redo;
            }

            public int RemoveCount { get; }

            public void Undo()
            {
                undoAction?.Invoke();
            }

            public void Commit()
            {
                commitAction?.Invoke();
            }
        }
    }
}
