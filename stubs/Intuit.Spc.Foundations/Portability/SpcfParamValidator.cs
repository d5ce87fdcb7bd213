// Part of the stand-in for Intuit's Foundations library (not the real one).
namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>Argument checks.</summary>
    public static class SpcfParamValidator
    {
        /// <summary>Throws SpcfApplicationException when value is null.</summary>
        public static void CheckIsNotNull(object value, string paramName)
        {
            if (value == null)
            {
                throw new SpcfApplicationException("Parameter " + paramName + " must not be null");
            }
        }
    }
}
