/*
 * Runs UPI person info and search requests end to end through SedexUpiService, which sends and
 * receives messages through the outbox, inbox and receipt folders that Settings places under
 * SEDEX_HOME, or under a fixed default folder. Each test builds its own service from Settings, so
 * a test can change the sender id, the outbox or the receipt timeout without affecting the others.
 * The failure cases are a receipt with a status other than 100, no receipt before the timeout, and
 * an answer whose data file carries a different eCH-0085 namespace version.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Concevis.Data.Common;
using SOSTAT.Services.PlausexCentral;
using SOSTAT.Services.Properties;
using SOSTAT.Services.SedexUPI;
using UPIQuery.Entities;
using UPIQuery.Model;
using UPIQuery.UPIQueryService;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// UPI person info and search as eCH-0085 messages through the sedex adapter stand-in (folders under SEDEX_HOME) and the UPI register behind it.
	// In the collection of the other sedex tests: they compare all that the dialogs showed.
	[Collection("Settings")]
	public class UpiSedexTests
	{
		readonly CDbObjectFactory f = Db.Factory();
		static readonly string Home = Environment.GetEnvironmentVariable("SEDEX_HOME") ?? "/tmp/sostat-sedex";

		/// <summary>
		/// Plain holder of search criteria; only the properties a test sets are filled, the rest
		/// stay null.
		/// </summary>
		class Search : UPIQuery.IUpiSearchPersonParameter
		{
			public string Firstnames { get; set; }
			public string OfficialName { get; set; }
			public string OriginalName { get; set; }
			public string Sex { get; set; }
			public DateTime? DateOfBirth { get; set; }
			public string Nationality { get; set; }
			public string PlaceOfBirth { get; set; }
		}

		/// <summary>
		/// Defaults to a working sender id, the shared outbox and a 30-second receipt timeout; only
		/// the outbox and timeout can be redirected, while the inbox and receipts always stay under
		/// Home.
		/// </summary>
		internal static SedexSettings Settings(string sSenderId = "T6-123456-1", string sOutbox = null, int nTimeout = 30)
		{
			SedexSettings s = new SedexSettings();
			s.Common.SenderId = sSenderId;
			s.Async.Home = Home;
			s.Async.Outbox = sOutbox ?? Path.Combine(Home, "outbox");
			s.Async.Inbox = Path.Combine(Home, "inbox");
			s.Async.Receipt = Path.Combine(Home, "receipts");
			s.Async.ResponseTimeout = nTimeout;
			return s;
		}

		[Fact]
		public void InfoForAKnownNumberReturnsThePerson()
		{
			var r = (getInfoPersonResponseType)Ui.Run(() => new SedexUpiService(Settings(), 1, f).ExecuteUpiQueryGetInfoPerson("7561234567897"));
			var upi = new UPIInfoPerson(r);
			Assert.True(upi.Accepted);
			// For this number the register's latest number equals the one queried.
			Assert.Equal(7561234567897UL, upi.latestAhvvn);
			personInformationType p = upi.ValuesStoredUnderAhvvn.person;
			Assert.Equal(new[] { "Muster", "Anna Maria", "Beispiel", "2", "8100" }, new[] { p.officialName, p.firstNames, p.originalName, p.sex, p.nationality.countryId });
			Assert.Equal(new DateTime(1980, 3, 5), p.dateOfBirth.Item);
			Assert.Equal("Bern", ((birthplaceTypeSwissTown)upi.ValuesStoredUnderAhvvn.placeOfBirth.Item).municipality.municipalityName);
		}

		[Fact]
		public void InfoForAnUnknownNumberIsRefused()
		{
			var upi = new UPIInfoPerson((getInfoPersonResponseType)Ui.Run(() => new SedexUpiService(Settings(), 1, f).ExecuteUpiQueryGetInfoPerson("7569999999994")));
			Assert.False(upi.Accepted);
			Assert.Equal("1: ahvvn not found", upi.RefusedReason);
		}

		[Fact]
		public void SearchReturnsTheMatchingPersons()
		{
			// The name is in lower case, yet both candidates are returned.
			var search = new Search { OfficialName = "muster", Sex = "1", DateOfBirth = new DateTime(1975, 11, 20) };
			var r = (searchPersonResponseType)Ui.Run(() => new SedexUpiService(Settings(), 1, f).ExecuteUpiQuerySearchPerson(search));
			Assert.Null(r.accepted.found);
			// An empty found paired with a non-empty maybeFound shows the search gave no single
			// hit; sorting makes the check independent of the order in which candidates arrive.
			Assert.Equal(new[] { "Hans", "Luca" }, r.accepted.maybeFound.Select(c => c.valuesStoredUnderAhvvn.person.firstNames).OrderBy(x => x));
		}

		// A receipt with status 300 ends the job with the stored text of the code; no receipt within the timeout ends it too.
		[Fact]
		public void ReceiptOtherThan100OrNoneInTimeFails()
		{
			// The sender id "unbekannt" draws a status 300 receipt; the query returns null rather
			// than throwing.
			Assert.Null(Ui.Run(() => new SedexUpiService(Settings("unbekannt"), 1, f).ExecuteUpiQueryGetInfoPerson("7561234567897")));
			Assert.Contains("300: Unbekannter Absender", Ui.Shown);
			// A fresh temporary folder that nothing watches, so the request is never picked up
			// and, with a one-second timeout, no receipt arrives.
			string sUnwatched = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			Assert.Null(Ui.Run(() => new SedexUpiService(Settings(sOutbox: sUnwatched, nTimeout: 1), 1, f).ExecuteUpiQueryGetInfoPerson("7561234567897")));
			Directory.Delete(sUnwatched, true);
			// A default-constructed exception gives the expected timeout text.
			Assert.Contains(new SedexReceiptTimeoutException().Message, Ui.Shown);
		}

		[Fact]
		public void AnswerInAnotherNamespaceIsInvalid()
		{
			var svc = new SedexUpiService(Settings(), 1, f);
			string sId = "26x" + Guid.NewGuid().ToString("N");
			// Sends the request by itself, so the answer can be altered before ProcessResponse
			// reads it.
			svc.PrepareData(sId, "7561234567897");
			Assert.Equal(100, svc.WaitingForReceipt(sId).statusCode);
			XNamespace ns = "http://www.ech.ch/xmlns/eCH-0090/1";
			// Finds the answer envelope whose eCH-0090 referenceMessageId is this request id and
			// takes the matching data_ file name.
			string sData = Directory.GetFiles(Path.Combine(Home, "inbox"), "envl_*").First(x => (string)XDocument.Load(x).Root.Element(ns + "referenceMessageId") == sId).Replace("envl_", "data_");
			// Changes the namespace version from 1 to 2, so the answer no longer deserialises as
			// eCH-0085/1.
			File.WriteAllText(sData, File.ReadAllText(sData).Replace("eCH-0085/1", "eCH-0085/2"));
			Assert.Equal(Resources.IDS_UPI_SEDEX_INVALID_RESPONSE, Assert.Throws<Exception>(() => svc.ProcessResponse<object>(sId, () => { }, 200)).Message);
			// Removes the answer pair, which is left in the shared inbox after the exception.
			File.Delete(sData);
			File.Delete(sData.Replace("data_", "envl_"));
		}
	}
}
