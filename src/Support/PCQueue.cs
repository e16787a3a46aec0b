using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Producer-consumer queue: at most capacity items wait, and a consumer thread of its own,
    /// named and of the priority given, hands each to onDequeued in order.
    /// </summary>
    public class PCQueue<T> : IDisposable
    {
        public Action<T> onDequeued;

        readonly Queue<T> items = new Queue<T>();
        readonly int capacity;
        bool disposed;

        public PCQueue(string name, ThreadPriority priority, int capacity)
        {
            this.capacity = capacity;
            var thread = new Thread(consume) { Name = name, Priority = priority, IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// False when the queue is full or disposed.
        /// </summary>
        public bool TryEnqueue(T item)
        {
            lock (items)
            {
                if (disposed || items.Count >= capacity)
                    return false;

                items.Enqueue(item);
                Monitor.Pulse(items);
                return true;
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }

        public void Dispose()
        {
            lock (items)
            {
                disposed = true;
                items.Clear();
                Monitor.PulseAll(items);
            }
        }

        void consume()
        {
            while (true)
            {
                T item;
                lock (items)
                {
                    while (items.Count == 0 && !disposed)
                        Monitor.Wait(items);
                    if (disposed)
                        return;

                    item = items.Dequeue();
                }
                onDequeued?.Invoke(item);
            }
        }
    }
}
