/*
 * Extends the dialog base with a typed ResultObject, through which a dialog can hand a value back
 * to its caller.
 */
namespace Passwarden.App.Helpers
{
    public class DialogBaseT<T> : DialogBase
    {
        public T ResultObject { get; set; }

        public DialogBaseT(bool showClose = false) : base(showClose)
        {
        }
    }
}
