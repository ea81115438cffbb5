using System;
using System.Collections.Generic;
using System.Linq;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Yields elements in ascending key order, buffering only those that arrive early.
    /// </summary>
    public static class BufferedSorter
    {
        /// <summary>
        /// Sorts a sequence of elements by a comparer within a specified sorting power
        /// </summary>
        /// <typeparam name="TSource">Element to be sorted</typeparam>
        /// <typeparam name="TKey">Type of the comparer</typeparam>
        /// <param name="source">Sequence of elements to be sorted</param>
        /// <param name="keySelector">comparer select method for the elements</param>
        /// <returns>Sorted sequence of elements</returns>
        public static IEnumerable<TSource> SortBy<TSource, TKey>(IEnumerable<TSource> source,
                                                                 Func<TSource, TKey> keySelector) where TKey : IComparable
        {
            // The source is enumerated twice, so it must yield the same elements in the same order
            // both times.
            var keys = new List<TKey>();

            foreach (var key in source)
            {
                TKey keyvalue = keySelector(key);

                keys.Add(keyvalue);
            }
            //Sort the list of keys once
            keys.Sort();

            /*
                 Quick HowTo:
                 1.) Take the next element of values.
                 2.) Return every element in Buffer matching the key we are looking for and move on to the next key.
                 3.) If the element matches the key we are looking for, return it and move on to the next key.
                 4.) Otherwise put the element into the Buffer.
                 5.) Repeat 1. -> 4.
             */

            int counter = 0;

            List<TSource> Buffer = new List<TSource>();
            int MaxBufferSize = 0;

            // Example: keys 3,1,2 sort to 1,2,3. Element 3 is buffered, 1 and 2 are returned as
            // they arrive, and 3 comes from the buffer after the loop.
            foreach (TSource element in source)
            {
                TKey wantedKey = keys[counter];

                //Return all elements of the Buffer matching the key we are looking for.
                while (Buffer.Any(ele => keySelector(ele).Equals(wantedKey)))
                {
                    TSource matchingTimeStamp = Buffer.First(ele => keySelector(ele).Equals(wantedKey));
                    counter++;
                    wantedKey = keys[counter];
                    Buffer.Remove(matchingTimeStamp);
                    yield return matchingTimeStamp;
                }

                //If next element of source is identical to the one we are looking for, return it.
                if (keySelector(element).Equals(wantedKey))
                {
                    counter++;
                    yield return element;
                    continue;
                }

                //Fill Buffer with an element.
                Buffer.Add(element);
                if (Buffer.Count > MaxBufferSize)
                    MaxBufferSize = Buffer.Count;
            }
            //Clear the Buffer if something is left there.
            while (counter < keys.Count && Buffer.Any(ele => keySelector(ele).Equals(keys[counter])))
            {
                TSource matchingTimeStamp = Buffer.First(ele => keySelector(ele).Equals(keys[counter]));
                counter++;
                Buffer.Remove(matchingTimeStamp);
                yield return matchingTimeStamp;
            }

            // Elements whose key was never reached in order are dropped here, not yielded.
            if (Buffer.Any())
            {
                Console.WriteLine("Warning, {0} lines stayed in Buffer after sorting", Buffer.Count);
                Buffer.Clear();
            }
            // Runs only if the caller enumerates to the end.
            Console.WriteLine("Maximal Buffer Size = {0}", MaxBufferSize);
        }
    }
}
