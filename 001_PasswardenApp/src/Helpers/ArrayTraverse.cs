/*
 * Steps a zero-based index array through every position of a multidimensional array like an
 * odometer, with the first dimension changing fastest.
 */
using System;

namespace Passwarden.App.Helpers
{
    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; i++)
            {
                // Stores the last valid index rather than the count, which is why Step compares
                // with <.
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// Increments the lowest dimension that is not yet at its last index and zeroes every
        /// dimension below it. Returns false once all dimensions are at their last index. For a 2x3
        /// array the order is [0,0],[1,0],[0,1],[1,1],[0,2],[1,2].
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; i++)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
