/*
 * Wraps another enumerator so that a Monitor lock on a caller-supplied object is held from
 * construction until Dispose, which blocks other holders of that lock for the whole loop.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;

    public class ThreadSafeEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> _inner;
        private readonly object syncRoot;

        public ThreadSafeEnumerator(IEnumerator<T> inner, object @lock)
        {
            _inner = inner;
            this.syncRoot = @lock;
            // The lock stays held for the enumerator's whole lifetime. Dispose must run on this
            // same thread, because Monitor.Exit throws when the calling thread does not own the
            // lock.
            Monitor.Enter(this.syncRoot);
        }

        public void Dispose()
        {
            Monitor.Exit(this.syncRoot);
        }

        public bool MoveNext()
        {
            return _inner.MoveNext();
        }

        public void Reset()
        {
            _inner.Reset();
        }

        public T Current
        {
            get { return _inner.Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }
    }
}
