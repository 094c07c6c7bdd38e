/*
 * Declares access to the UPI query. Credentials are set through UpiUser and UpiPasswort or passed
 * to the second Authenticate overload, and IsAuthenticated reports the state. The two async
 * methods look up one person by insurance number or search persons based on an entity.
 */
using System.Threading.Tasks;
using UPIQuery;
using UPIQuery.Entities;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;

namespace SOSTAT.Services.Interfaces
{
    /// <summary>
    /// Interface zum kommunizieren mit der UPI Abfrage
    /// </summary>
    public interface IUpi
    {
        string UpiUser { get; set; }
        string UpiPasswort { get; set; }
        bool Authenticate();
        bool Authenticate(string sUpiUser, string sUpiEncryptPasswort);
        bool IsAuthenticated { get; }
        Task<UPIInfoPerson> GetInfoPerson(string sVersichertennummer, CDbValueInt32 nSpracheId, CDbObjectFactory dbObjectFactory);
        Task<ISearchPersonResult> SearchPersons(CEntityBase entity, CDbValueInt32 nSpracheId, int? nErhebungsjahr, CDbObjectFactory dbObjectFactory);
    }
    
}
