/*
 * Reduces an infrastructure record to one int by joining its fields into a string and hashing that
 * string, so records with the same field text give the same value. Null fields join as empty text,
 * and field boundaries are lost: "ab"+"c" and "a"+"bc" produce the same string.
 */
using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Extensions
{
    public static class InfrastructureExtensions
    {
        public static int GetHashValue(this SOSTAT.Entities.Model.Infrastructure infrastructure)
        {
            return
                (infrastructure.SqlServerName +
                infrastructure.ClientOS +
                infrastructure.ServerOS +
                infrastructure.SqlServerVersion +
                infrastructure.FFSVersion +
                infrastructure.ProgramVersion +
                infrastructure.DatabaseVersion +
                $"{infrastructure.SozialleistungstraegerId}" +
                infrastructure.SedexAsyncHome +
                infrastructure.SedexAsyncInbox +
                infrastructure.SedexAsyncOutbox +
                infrastructure.SedexAsyncReceipt +
                infrastructure.SedexSyncBaseUrl
                ).GetHashCode();
        }
    }
}
