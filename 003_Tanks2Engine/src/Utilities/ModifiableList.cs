/*
 * Wraps a List<T> behind add, remove, count and two ways to enumerate. GetSafeEnumerator walks a
 * copy, so a loop may add or remove items, while the plain enumerator walks the live list.
 */
namespace Tanks2Engine.Utilities
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A list whose safe enumerator allows Add and Remove while iterating: it walks a snapshot.
    /// </summary>
    public class ModifiableList<T> : IReadOnlyCollection<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public IEnumerable<T> GetSafeEnumerator()
        {
            // The array is copied once per call, so changes during the loop aren't seen until the
            // next call.
            return _items.ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Changing the list during this walk makes List's enumerator throw on its next step.
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
