/*
 * Keeps items in a binary min-heap held in a List: the children of index i sit at 2i+1 and 2i+2,
 * and no parent compares greater than its children. Enqueue adds at the end and sifts the item up,
 * while Dequeue moves the last item to the root and sifts it down, so both take logarithmic time.
 * Peek reads the smallest item directly, and IsConsistent re-checks the heap rule over the whole
 * list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private List<T> data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PriorityQueue()
        {
            this.data = new List<T>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enqueue(T item)
        {
            this.data.Add(item);

            // Sift up: swap with the parent at (ci-1)/2 until the parent is not greater, so a new
            // item at index 4 is compared with index 1, then index 0; an equal parent stops the
            // climb.
            int ci = this.data.Count - 1;

            while (ci > 0)
            {
                int pi = (ci - 1) / 2;
                if (this.data[ci].CompareTo(this.data[pi]) >= 0)
                    break;
                T tmp = this.data[ci]; this.data[ci] = this.data[pi]; this.data[pi] = tmp;
                ci = pi;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Dequeue()
        {
            // The queue must not be empty, because with no items li is -1 and the indexing throws.
            // With one item the root is also the last item, so the list simply ends up empty.
            int li = this.data.Count - 1;
            T frontItem = this.data[0];
            this.data[0] = this.data[li];
            this.data.RemoveAt(li);

            --li;
            int pi = 0;
            while (true)
            {
                // Sift down: choose the smaller of the two children and swap while the parent is
                // greater, stopping once the left child index passes the new last index li.
                int ci = pi * 2 + 1; if (ci > li) break;
                int rc = ci + 1;
                if (rc <= li)
                {
                    T res = this.data[rc];
                    if (res.CompareTo(this.data[ci]) < 0)
                        ci = rc;
                }
                if (this.data[pi].CompareTo(data[ci]) <= 0) break;
                T tmp = this.data[pi]; this.data[pi] = this.data[ci]; this.data[ci] = tmp;
                pi = ci;
            }
            return frontItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Peek()
        {
            // Also throws on an empty queue; the root is always the smallest item.
            T frontItem = this.data[0];
            return frontItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Count()
        {
            return this.data.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < this.data.Count; ++i)
                s += this.data[i] + " ";
            s += "count = " + this.data.Count;
            return s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsConsistent()
        {
            // is the heap property true for all data?
            if (this.data.Count == 0) return true;
            int li = this.data.Count - 1; // last index
            for (int pi = 0; pi < this.data.Count; ++pi) // each parent index
            {
                int lci = 2 * pi + 1; // left child index
                int rci = 2 * pi + 2; // right child index

                if (lci <= li)
                {
                    T res = this.data[pi];
                    if (res.CompareTo(this.data[lci]) > 0) return false; // if parent bigger than left child
                }
                if (rci <= li)
                    if (this.data[pi].CompareTo(this.data[rci]) > 0) return false; // if parent bigger than right child
            }
            return true;
        }
    }
}
