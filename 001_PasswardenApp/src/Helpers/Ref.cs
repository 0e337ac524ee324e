/*
 * Wraps one value of type T in a mutable object so that several holders can share it and change
 * it.
 */
namespace Passwarden.App.Helpers
{
    public class Ref<T>
    {
        public T Field { get; set; }
    }
}
