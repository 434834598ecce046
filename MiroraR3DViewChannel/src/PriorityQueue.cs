using System;
using System.Collections.Generic;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// Coda a priorita' basata su un min-heap
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        /// <summary>
        /// Il buffer contenente gli items
        /// </summary>
        List<T> data;

        /// <summary>
        /// Crea la priorityQueue
        /// </summary>
        public PriorityQueue()
        {
            // The list is a binary heap stored as an array. The item that sorts lowest by
            // CompareTo is always at index 0.
            this.data = new List<T>();
        }

        /// <summary>
        /// Accoda un item
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item)
        {
            // The new item goes at the end and sifts up. For example, adding 1 to [3, 5] places it
            // at index 2, whose parent is (2 - 1) / 2 = 0, so it swaps with 3.
            data.Add(item);
            int ci = data.Count - 1; // child index; start at end
            while (ci > 0)
            {
                int pi = (ci - 1) / 2; // parent index
                // Sifting stops on equal items, so the heap does not keep arrival order among
                // items of the same priority.
                if (data[ci].CompareTo(data[pi]) >= 0)
                    break; // child item is larger than (or equal) parent so we're done
                T child = data[ci]; data[ci] = data[pi]; data[pi] = child;
                ci = pi;
            }
        }

        /// <summary>
        /// Estrae un item
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            // assumes pq is not empty; up to calling code
            int li = data.Count - 1; // last index (before removal)
            T frontItem = data[0];   // fetch the front
            // Moving the last item into the root before removing it keeps the list contiguous. The
            // loop below then sifts the root down to restore heap order.
            data[0] = data[li];
            data.RemoveAt(li);

            --li; // last index (after removal)
            int pi = 0; // parent index. start at front of pq
            while (true)
            {
                // The children of index i are at 2i + 1 and 2i + 2. For example, index 1 has
                // children at 3 and 4.
                int ci = pi * 2 + 1; // left child index of parent
                if (ci > li) break;  // no children so done
                int rc = ci + 1;
                if (rc <= li && data[rc].CompareTo(data[ci]) < 0) // if there is a rc (ci + 1), and it is smaller than left child, use the rc instead
                    ci = rc;
                if (data[pi].CompareTo(data[ci]) <= 0) break; // parent is smaller than (or equal to) smallest child so done
                T parent = data[pi]; data[pi] = data[ci]; data[ci] = parent; // swap parent and child
                pi = ci;
            }

            return frontItem;
        }

        /// <summary>
        /// Peek the first element form the queue
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            // The queue must not be empty, or the list indexer throws ArgumentOutOfRangeException.
            return data[0];
        }

        /// <summary>
        /// Numero di item nella coda
        /// </summary>
        /// <returns></returns>
        public Int32 Count()
        {
            return data.Count;
        }

        /// <summary>
        /// Rappresentazione testuale della coda
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string s = "";
            // Items appear in heap array order, not in sorted order.
            for (int i = 0; i < data.Count; ++i)
                s += data[i].ToString() + " ";
            s += "count = " + data.Count;
            return s;
        }

        /// <summary>
        /// Controlla la consistenza della coda, utile per i test case...
        /// </summary>
        /// <returns></returns>
        public bool IsConsistent()
        {
            // is the PQ internally consistent?
            if (this.data.Count == 0) return true;
            int li = data.Count - 1; // last index

            for (int pi = 0; pi < data.Count; ++pi) // each parent index
            {
                int lci = 2 * pi + 1; // left child index
                int rci = 2 * pi + 2; // right child index

                if (lci <= li && data[pi].CompareTo(data[lci]) > 0) return false; // if lc exists and it's greater than parent then bad.
                if (rci <= li && data[pi].CompareTo(data[rci]) > 0) return false; // check the right child too.
            }
            return true; // passed all checks
        } // IsConsistent

    }
}
