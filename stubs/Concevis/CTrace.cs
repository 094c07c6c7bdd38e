// Stands in for the Concevis tracing class (Concevis.Diagnostics.CTrace), writing through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Concevis.Diagnostics
{
	public static class CTrace
	{
		public static void TraceError(string message)
		{
			Trace.TraceError(message);
		}

		public static void TraceWarning(string message)
		{
			Trace.TraceWarning(message);
		}

		public static void TraceInfo(string message)
		{
			Trace.TraceInformation(message);
		}

		public static void TraceException(Exception exception)
		{
			TraceException(exception.StackTrace, exception.ToString(), "");
		}

		public static void TraceException(string stackTrace, string message)
		{
			TraceException(stackTrace, message, "");
		}

		/// <summary>Error with its stack trace and context (SQL text, script or empty).</summary>
		public static void TraceException(string stackTrace, string message, string context)
		{
			Trace.TraceError(string.IsNullOrEmpty(context) ? "{0}\n{1}" : "{0}\n{1}\n{2}", message, stackTrace, context);
		}
	}
}
