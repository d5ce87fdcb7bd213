// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>Thread-safe list; Iterator and foreach walk a snapshot.</summary>
    [Serializable]
    public class SpcfArrayList<T> : SpcfList<T>
    {
        private readonly List<T> mItems = new List<T>();

        public SpcfArrayList()
        {
        }

        public static SpcfArrayList<U> CreateInstance<U>()
        {
            return new SpcfArrayList<U>();
        }

        public void Add(T item)
        {
            lock (mItems) { mItems.Add(item); }
        }

        public T GetItem(int i)
        {
            lock (mItems) { return mItems[i]; }
        }

        public void RemoveAt(int i)
        {
            lock (mItems) { mItems.RemoveAt(i); }
        }

        /// <summary>Removes every element equal to one in other.</summary>
        public void RemoveAll(SpcfCollectionIterable<T> other)
        {
            List<T> others = new List<T>(other);
            lock (mItems) { mItems.RemoveAll(others.Contains); }
        }

        public int Size
        {
            get { lock (mItems) { return mItems.Count; } }
        }

        public ISpcfIterator<T> Iterator
        {
            get { return new SnapshotIterator(Snapshot()); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Snapshot()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private T[] Snapshot()
        {
            lock (mItems) { return mItems.ToArray(); }
        }

        private class SnapshotIterator : ISpcfIterator<T>
        {
            private readonly T[] mItems;
            private int mNext;

            public SnapshotIterator(T[] items)
            {
                mItems = items;
            }

            public bool HasNext()
            {
                return mNext < mItems.Length;
            }

            public T Next()
            {
                if (mNext >= mItems.Length)
                {
                    throw new InvalidOperationException("No more elements");
                }
                return mItems[mNext++];
            }
        }
    }
}
