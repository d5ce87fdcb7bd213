// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability.Threading
{
    /// <summary>Work a SpcfThread runs.</summary>
    public interface ISpcfRunnable
    {
        void Run();
    }
}
