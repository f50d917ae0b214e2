/*
 * Wraps a private List<T> so that each change, lookup, indexer access and copy runs inside a lock
 * on one private object, giving callers an IList<T> that several threads can share. Both
 * GetEnumerator methods pass the list's enumerator and that same lock object to
 * ThreadSafeEnumerator, so enumeration is tied to the lock the other members use.
 */
using System.Collections;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    [System.Serializable]
    public class ThreadSafeList<T> : IList<T>
    {
        private List<T> _list = new List<T>();
        /// <summary>
        /// A private lock object rather than this, so outside code cannot take the same lock; every
        /// enumerator created below gets it too.
        /// </summary>
        private readonly object syncRoot = new object();

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new ThreadSafeEnumerator<T>(_list.GetEnumerator(), syncRoot);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ThreadSafeEnumerator<T>(_list.GetEnumerator(), syncRoot);
        }

        public void Add(T item)
        {
            lock (syncRoot)
            {
                _list.Add(item);
            }
        }

        /// <summary>
        /// Takes only this list's lock; items is read through its own enumerator, which is built
        /// with items' lock object.
        /// </summary>
        public void AddRange(ThreadSafeList<T> items)
        {
            lock (syncRoot)
            {
                _list.AddRange(items);
            }
        }

        public void Insert(int index, T item)
        {
            lock (syncRoot)
            {
                _list.Insert(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (syncRoot)
            {
                _list.RemoveAt(index);
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                _list.Clear();
            }
        }

        public bool Remove(T item)
        {
            bool result;
            lock (syncRoot)
            {
                result = _list.Remove(item);
            }
            return result;
        }

        public int IndexOf(T item)
        {
            lock (syncRoot)
            {
                return _list.IndexOf(item);
            }
        }

        /// <summary>
        /// Index checks come from the inner List, so an out-of-range index throws inside the lock,
        /// and the lock is still released.
        /// </summary>
        public T this[int index]
        {
            get { lock (syncRoot) { return _list[index]; } }
            set { lock (syncRoot) { _list[index] = value; } }
        }

        public bool Contains(T item)
        {
            lock (syncRoot)
            {
                return _list.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (syncRoot)
            {
                _list.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Always false, since Add, Insert, Remove, Clear and the indexer setter all change the
        /// list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
    }
}
