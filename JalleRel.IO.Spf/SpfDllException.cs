using System;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// An exception that is thrown when the DLL reported an error
    /// </summary>
    public class SpfDllException : Exception
    {
        /// <summary>
        /// Carries the driver result code so SpfTransaction can choose a recovery handler.
        /// </summary>
        private readonly SpfResultCode _resultCode;

        /// <summary>
        /// The result code from the DLL
        /// </summary>
        public SpfResultCode ResultCode { get { return _resultCode; } }

        /// <summary>
        /// Initializes a new instance of the SpfDllException class with a specified error code and error message
        /// </summary>
        /// <param name="resultCode">The result code from the DLL</param>
        /// <param name="message">The message that describes the error</param>
        public SpfDllException(SpfResultCode resultCode, string message)
            : base(message)
        {
            _resultCode = resultCode;
        }
    }
}
