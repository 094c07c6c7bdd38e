/*
 * Declares the contract for UPI person queries. It builds request XML either for a lookup by
 * insurance number or for a search, and prepares data under a message id. It then waits for a
 * receipt and turns response XML into a result of the type the caller asks for.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Xml.Linq;
using UPIQuery;
using UPIQuery.Model;

namespace SOSTAT.Services.Interfaces
{
    public interface ISedexUpiService
    {
        int TransferSteps { get; }
        XDocument CreateGetInfoPersonRequestXml(string sVersichertennummer);
        XDocument CreateSearchPersonRequestXml(IUpiSearchPersonParameter searchParams);
        T CreateResponseTypeFromXml<T>(string sXml, XNamespace ns, string sRootElement);
        void PrepareData(string sMessageId, string sVersichertnummer);
        void PrepareData(string sMessageId, IUpiSearchPersonParameter upiSearchPersonParameter);
        PlausexCentral.receiptType WaitingForReceipt(string sMessageId);
        /// <summary>
        /// sMessageId is the key also passed to PrepareData and WaitingForReceipt, so all calls for
        /// one query must use the same id.
        /// </summary>
        T ProcessResponse<T>(string sMessageId, Action Received, int nPollingInterval);
        Task<object> ExecuteUpiQueryGetInfoPerson(string sVersichertennummer);
        Task<object> ExecuteUpiQuerySearchPerson(IUpiSearchPersonParameter searchPersonParameter);
        void StopTimers();
    }
}
