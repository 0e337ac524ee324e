/*
 * Returns the first custom attribute of type T on a type, including inherited ones by default, or
 * default(T) when there is none.
 */
using System;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public static class TypeExtensions
    {
        public static T GetAttribute<T>(this Type type, bool inherit = true) => type.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
    }
}
