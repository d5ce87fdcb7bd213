// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>An indexed collection.</summary>
    public interface SpcfList<T> : SpcfCollectionIterable<T>
    {
        T GetItem(int index);
    }
}
