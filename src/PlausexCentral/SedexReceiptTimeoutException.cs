using System;

namespace SOSTAT.Services.PlausexCentral
{
    /// <summary>
    /// Exception welche geworfen wird wenn ein Messagequittung nicht innerhalb der konfigurierten Frist eintrifft
    /// </summary>
    public class SedexReceiptTimeoutException : Exception
    {
        /// <summary>
        /// Carries no message. Callers recognise the timeout by its type.
        /// </summary>
        public SedexReceiptTimeoutException()
        {
        }
    }
}
