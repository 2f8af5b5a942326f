using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// An exception that is thrown when a communication error occurred
    /// </summary>
    [Serializable]
    public class SpfCommunicationException : Exception
    {
        /// <summary>
        /// Holds every driver error collected across retries. It is empty when only a message or a
        /// generic inner exception was given.
        /// </summary>
        private readonly List<SpfDllException> _spfDllExceptions = new List<SpfDllException>();

        /// <summary>
        /// A list of communication error messages
        /// </summary>
        public IEnumerable<SpfDllException> SpfDllExceptions { get { return _spfDllExceptions; } }

        /// <summary>
        /// Initializes a new instance of the SpfCommunicationException class
        /// </summary>
        public SpfCommunicationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SpfCommunicationException class with a specified error message
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public SpfCommunicationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SpfCommunicationException class with a specified error message and inner exception
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="inner">The inner exception</param>
        public SpfCommunicationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SpfCommunicationException class with a specified error message and inner SPF dll exception
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="inner">The inner SPF dll exception</param>
        public SpfCommunicationException(string message, SpfDllException inner) : base(message, inner)
        {
            // The inner exception is kept both as InnerException and in SpfDllExceptions, so
            // either can be inspected.
            _spfDllExceptions.Add(inner);
        }

        /// <summary>
        /// Initializes a new instance of the SpfCommunicationException class with a specified inner SPF dll exception
        /// </summary>
        /// <param name="inner">The inner SPF dll exception</param>
        public SpfCommunicationException(SpfDllException inner)
            : base(inner.Message, inner)
        {
            _spfDllExceptions.Add(inner);
        }

		/// <summary>
		/// Initializes a new instance of the SpfCommunicationException class with a specified error message and a series of inner SPF dll exceptions
		/// </summary>
		/// <param name="message">The message that describes the error</param>
		/// <param name="inner">The inner exception</param>
		public SpfCommunicationException(string message, IEnumerable<SpfDllException> inner) : base(message)
		{
			_spfDllExceptions.AddRange(inner);
		}
    }
}
