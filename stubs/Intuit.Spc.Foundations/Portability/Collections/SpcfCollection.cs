// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Collections
{
    /// <summary>A collection with a size.</summary>
    public interface SpcfCollection<T>
    {
        int Size { get; }
    }
}
