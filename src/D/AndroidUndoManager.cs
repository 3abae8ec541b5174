/*
 * Forwards each undo transaction unchanged to the shared UndoSnackbar instance.
 */
namespace Music.D
{
    public class AndroidUndoManager : UndoManager
    {
        public override void CreateTransaction(UndoTransaction transaction)
        {
            UndoSnackbar.Instance.CreateTransaction(transaction);
        }
    }
}
