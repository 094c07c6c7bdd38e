// Stands in for the UPIQuery library's query interfaces and its info-person result.
using UPIQuery.Model;
using UPIQuery.UPIQueryService;

namespace UPIQuery
{
	/// <summary>Search values of an eCH-0085 searchPersonRequest; PlaceOfBirth is "city;country".</summary>
	public interface IUpiSearchPersonParameter
	{
		string Firstnames { get; }
		string OfficialName { get; }
		string OriginalName { get; }
		string Sex { get; }
		System.DateTime? DateOfBirth { get; }
		string Nationality { get; }
		string PlaceOfBirth { get; }
	}

	/// <summary>A person as the UPI register answers for one AHV number.</summary>
	public interface IUPIPerson
	{
		bool? Accepted { get; }
		string RefusedReason { get; }
		ulong latestAhvvn { get; }
		valuesStoredUnderAhvvnType ValuesStoredUnderAhvvn { get; }
	}
}

namespace UPIQuery.Entities
{
	public interface ISearchPersonResult
	{
	}

	/// <summary>The answer to a getInfoPersonRequest: accepted with the register's values, or refused with its reason.</summary>
	public class UPIInfoPerson : IUPIPerson
	{
		private readonly getInfoPersonResponseType m_response;

		public UPIInfoPerson(getInfoPersonResponseType response)
		{
			m_response = response;
		}

		public bool? Accepted { get { return m_response.accepted != null; } }

		public string RefusedReason
		{
			get { return m_response.refused == null ? null : m_response.refused.reason + (string.IsNullOrEmpty(m_response.refused.detailedReason) ? "" : ": " + m_response.refused.detailedReason); }
		}

		public ulong latestAhvvn { get { return m_response.accepted?.latestAhvvn ?? 0; } }

		public valuesStoredUnderAhvvnType ValuesStoredUnderAhvvn { get { return m_response.accepted?.valuesStoredUnderAhvvn; } }
	}
}
