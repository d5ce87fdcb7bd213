// Part of the stand-in for Intuit's Foundations library (not the real one).
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>A collection that can be iterated, also with foreach.</summary>
    public interface SpcfCollectionIterable<T> : SpcfCollection<T>, IEnumerable<T>
    {
        ISpcfIterator<T> Iterator { get; }
    }
}
