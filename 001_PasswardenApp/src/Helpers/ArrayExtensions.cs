/*
 * Calls an action for every index tuple of an array of any rank, using ArrayTraverse to produce
 * the indices.
 */
using System;

namespace Passwarden.App.Helpers
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // An empty array returns here, because ArrayTraverse would otherwise still report the
            // all-zero position once.
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            // The same Position array is passed on every call and changed in place by Step, so an
            // action that keeps an index must copy it.
            do action(array, walker.Position);
            while (walker.Step());
        }
    }
}
