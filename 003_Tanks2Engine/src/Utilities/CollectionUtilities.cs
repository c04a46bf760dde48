/*
 * Adds a lazy shuffle extension that copies the source when enumeration starts and yields each
 * element once in random order.
 */
namespace Tanks2Engine.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionUtilities
    {
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, FastRandom rng)
        {
            T[] elements = source.ToArray();
            for (int i = elements.Length - 1; i >= 0; i--)
            {
                // Swap element "i" with a random earlier element (including itself)
                var swapIndex = rng.Next(i + 1);
                yield return elements[swapIndex];
                // Moves the last unchosen element into the yielded slot, so indices 0..i-1 hold
                // exactly the remaining candidates.
                elements[swapIndex] = elements[i];
            }
        }
    }
}
