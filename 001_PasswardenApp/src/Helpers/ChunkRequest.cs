/*
 * Splits a list into a fixed number of consecutive chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace Passwarden.App.Helpers
{
    public class ChunkRequest
    {
        /// <summary>
        /// Each chunk holds up to ceil(count / totalPartitions) items, so later chunks may be short
        /// or empty: 10 items in 4 gives 3, 3, 3, 1, and 5 items in 4 gives 2, 2, 1, 0.
        /// </summary>
        public static List<T>[] Partition<T>(List<T> list, int totalPartitions)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            if (totalPartitions < 1)
                throw new ArgumentOutOfRangeException("totalPartitions");

            var partitions = new List<T>[totalPartitions];

            int maxSize = (int)Math.Ceiling(list.Count / (double)totalPartitions);
            int k = 0;

            for (int i = 0; i < partitions.Length; i++)
            {
                partitions[i] = new List<T>();
                for (int j = k; j < k + maxSize; j++)
                {
                    // Stops at the end of the list, leaving the remaining partitions empty.
                    if (j >= list.Count)
                        break;
                    partitions[i].Add(list[j]);
                }
                k += maxSize;
            }

            return partitions;
        }
    }
}
