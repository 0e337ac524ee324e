/*
 * Void delegates that return one to three values through out parameters.
 */
namespace Passwarden.App.Helpers
{
    public delegate void OutAction<T1>(out T1 a);
    public delegate void OutAction<T1, T2>(out T1 a, out T2 b);
    public delegate void OutAction<T1, T2, T3>(out T1 a, out T2 b, out T3 c);
}
