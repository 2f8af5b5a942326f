/*
 * Describes one exception for the error log: its type, message and stack trace.
 */
using System;

namespace LANRONIX.Tools
{
	class ExceptionInformation
	{
		private readonly Exception _exception;

		public ExceptionInformation(Exception exception)
		{
			_exception = exception;
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}\n{2}",
				_exception.GetType().FullName, _exception.Message, _exception.StackTrace);
		}
	}
}
