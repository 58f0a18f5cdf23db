using System;

namespace Edify.Localisation
{
    /// <summary>
    /// Error Handler used within the Localisation Solution
    /// </summary>
    internal class ErrorHandler
    {
        #region Error Handling

        /// <summary>
        /// Overload - Api Error Handling for Localisation
        /// </summary>
        /// <param name="exceptionError">string - Error Message to be Broadcasted</param>
        public static void ThrowError(string exceptionError)
        {
            // Every library error surfaces as a plain Exception prefixed with this source name, so
            // callers cannot catch by type.
            ThrowError(exceptionError, "Edify Localisation");
        }
        
        /// <summary>
        /// Api Error Handling for Localisation
        /// </summary>
        /// <param name="exceptionError">string - Error Message to be Broadcasted</param>
        /// <param name="source">string - Source of error</param>
        private static void ThrowError(string exceptionError, string source)
        {
            // Message format is "source - Error : message"; outer catch blocks wrap inner messages
            // again, so text nests.
            throw new Exception(source + " - Error : " + exceptionError);
        }

        #endregion

    }
}
