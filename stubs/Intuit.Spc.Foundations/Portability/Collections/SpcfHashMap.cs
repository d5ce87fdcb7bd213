// Part of the stand-in for Intuit's Foundations library (not the real one).
using System;
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>Thread-safe map that remembers insertion order.</summary>
    [Serializable]
    public class SpcfHashMap<K, V> : SpcfMap<K, V>
    {
        private readonly Dictionary<K, V> mMap = new Dictionary<K, V>();
        private readonly List<K> mOrder = new List<K>();

        public SpcfHashMap()
        {
        }

        public void Add(K key, V value)
        {
            lock (mMap)
            {
                if (!mMap.ContainsKey(key))
                {
                    mOrder.Add(key);
                }
                mMap[key] = value;
            }
        }

        public V GetItem(K key)
        {
            if (key == null)
            {
                return default(V);
            }
            lock (mMap)
            {
                V value;
                mMap.TryGetValue(key, out value);
                return value;
            }
        }

        public void Remove(K key)
        {
            lock (mMap)
            {
                if (mMap.Remove(key))
                {
                    mOrder.Remove(key);
                }
            }
        }

        public int Size
        {
            get { lock (mMap) { return mMap.Count; } }
        }

        public SpcfList<K> KeyList
        {
            get
            {
                SpcfArrayList<K> result = new SpcfArrayList<K>();
                lock (mMap)
                {
                    foreach (K key in mOrder)
                    {
                        result.Add(key);
                    }
                }
                return result;
            }
        }

        public SpcfList<V> ValueList
        {
            get
            {
                SpcfArrayList<V> result = new SpcfArrayList<V>();
                lock (mMap)
                {
                    foreach (K key in mOrder)
                    {
                        result.Add(mMap[key]);
                    }
                }
                return result;
            }
        }
    }
}
