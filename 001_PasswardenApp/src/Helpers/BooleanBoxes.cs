/*
 * Shared boxed true and false objects, so boxing a bool does not allocate a new object each time.
 */
namespace Passwarden.App.Helpers
{
    public static class BooleanBoxes
    {
        public static readonly object TrueBox = true;
        public static readonly object FalseBox = false;

        public static object Box(bool value)
        {
            return value ? TrueBox : FalseBox;
        }
    }
}
