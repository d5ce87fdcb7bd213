// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>A key/value map; KeyList and ValueList are snapshots in insertion order.</summary>
    public interface SpcfMap<K, V>
    {
        /// <summary>Adds or replaces the value for key.</summary>
        void Add(K key, V value);

        /// <summary>The value for key, or default(V) when absent or key is null.</summary>
        V GetItem(K key);

        void Remove(K key);

        int Size { get; }

        SpcfList<K> KeyList { get; }

        SpcfList<V> ValueList { get; }
    }
}
