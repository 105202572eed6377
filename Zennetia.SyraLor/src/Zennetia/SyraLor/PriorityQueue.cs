using System;
using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A binary heap. The ordering function gets two items and returns nonzero when the second
    /// must come out before the first; items that tie come out in no particular order.
    /// </summary>
    internal class PriorityQueue<T>
    {
        private readonly List<T> heap = new List<T>();
        private readonly BinaryOperation<int, T, T> secondFirst;

        public PriorityQueue(BinaryOperation<int, T, T> secondFirst)
        {
            this.secondFirst = secondFirst;
        }

        public int Count
        {
            get { return heap.Count; }
        }

        public void Enqueue(T item)
        {
            heap.Add(item);
            int i = heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (secondFirst(heap[parent], heap[i]) == 0)
                    break;
                Swap(i, parent);
                i = parent;
            }
        }

        /// <summary>
        /// The first item, left in the queue.
        /// </summary>
        public T Peek()
        {
            if (heap.Count == 0)
                throw new InvalidOperationException("The queue is empty.");
            return heap[0];
        }

        /// <summary>
        /// Takes out the first item.
        /// </summary>
        public T Dequeue()
        {
            var first = Peek();
            RemoveAt(0);
            return first;
        }

        /// <summary>
        /// Removes every item that matches; returns how many were removed.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            int removed = 0;
            for (int i = heap.Count - 1; i >= 0; i--)
            {
                if (match(heap[i]))
                {
                    RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        public void Clear()
        {
            heap.Clear();
        }

        private void RemoveAt(int index)
        {
            int last = heap.Count - 1;
            Swap(index, last);
            heap.RemoveAt(last);
            if (index >= heap.Count)
                return;
            // The moved item may need to go either way.
            int i = index;
            while (i > 0 && secondFirst(heap[(i - 1) / 2], heap[i]) != 0)
            {
                Swap(i, (i - 1) / 2);
                i = (i - 1) / 2;
            }
            while (true)
            {
                int left = 2 * i + 1, right = left + 1, best = i;
                if (left < heap.Count && secondFirst(heap[best], heap[left]) != 0)
                    best = left;
                if (right < heap.Count && secondFirst(heap[best], heap[right]) != 0)
                    best = right;
                if (best == i)
                    break;
                Swap(i, best);
                i = best;
            }
        }

        private void Swap(int a, int b)
        {
            var t = heap[a];
            heap[a] = heap[b];
            heap[b] = t;
        }
    }
}
