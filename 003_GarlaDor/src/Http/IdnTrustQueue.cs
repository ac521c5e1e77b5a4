/*
 * Is a first-in, first-out queue of IdnTrust objects in which every operation locks the underlying
 * non-generic Queue, so enqueue, dequeue, clear and count from several threads do not interleave.
 */
using System.Collections;
using GarlaDor.Common;

namespace GarlaDor.Http
{
    /// <summary>
    ///     Klasse, um das Trust Objekt aufnehmen zu koennen und sehr effizient zu gestalten
    /// </summary>
    public class IdnTrustQueue
    {
        private Queue queue;

        public IdnTrustQueue()
        {
            queue = new Queue();
        }


        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }


        public IdnTrust Dequeue()
        {
            IdnTrust _trust = null;
            lock (queue)
            {
                // An empty queue yields null rather than an exception, so callers must test for
                // null.
                if (queue.Count > 0)
                {
                    _trust = (IdnTrust) queue.Dequeue();
                }
            }

            return _trust;
        }


        /// <summary>
        ///     Appending a queue element.
        /// </summary>
        /// <param name="oIdnTrust"></param>
        public void Enqueue(IdnTrust oIdnTrust)
        {
            lock (queue)
            {
                queue.Enqueue(oIdnTrust);
            }
        }


        public int Length()
        {
            int len = 0;
            lock (queue)
            {
                // The count is a snapshot; other threads may change it as soon as the lock is
                // released.
                len = queue.Count;
            }

            return len;
        }
    }
}
