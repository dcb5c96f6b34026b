/*
 * Turns a VISA status into control flow: a negative code throws a VisaStatusException carrying
 * that status, and zero or a positive code returns with no effect.
 */
namespace Welreto.Visa
{
    /// <summary>
    /// Provides a set of static methods used to process status identifiers returned by the VISA implementation.
    /// </summary>
    public static class VisaHelpers
    {
        /// <summary>
        /// Verifies if the specified status was an error and throws an exception based on it if necessary. You can use this method to
        /// verify if the returned status determines an error and raises an exception based on it.
        /// </summary>
        /// <param name="status">The VisaStatus returned by the VISA function.</param>
        public static void CheckStatus(VisaStatus status)
        {
            // Every procedure declared in VisaLib returns its error results as negative values, so
            // the sign alone decides.
            if (status < 0)
            {
                throw new VisaStatusException(status);
            }
        }
    }
}
