// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>Java-style iterator.</summary>
    public interface ISpcfIterator<T>
    {
        bool HasNext();

        T Next();
    }
}
