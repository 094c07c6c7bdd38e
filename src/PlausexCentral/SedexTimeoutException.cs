using System;

namespace SOSTAT.Services.PlausexCentral
{
	/// <summary>
	/// Thrown when the sedex answer does not arrive within the configured time. Callers recognise
	/// the timeout by its type.
	/// </summary>
	public class SedexTimeoutException : Exception
	{
	}
}
