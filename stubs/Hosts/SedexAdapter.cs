// Stands in for the sedex adapter with the participants behind it: takes the messages of SEDEX_HOME/outbox, writes their receipts to receipts/ and the answers (loopback, central plausibility check, UPI) to inbox/.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Hosts
{
	public static class SedexAdapter
	{
		private static readonly XNamespace Envelope = "http://www.ech.ch/xmlns/eCH-0090/1";
		private static readonly XNamespace Receipt = "http://www.ech.ch/xmlns/eCH-0090/2";
		private static readonly XNamespace Upi = "http://www.ech.ch/xmlns/eCH-0085/1";

		/// <summary>
		/// Polls the outbox of sHome (no home: no adapter) and delivers each envelope with its data file.
		/// </summary>
		public static async Task Run(string sHome)
		{
			if (string.IsNullOrEmpty(sHome))
			{
				return;
			}
			string sOutbox = Path.Combine(sHome, "outbox"), sInbox = Path.Combine(sHome, "inbox"), sReceipts = Path.Combine(sHome, "receipts");
			Array.ForEach(new[] { sOutbox, sInbox, sReceipts }, s => Directory.CreateDirectory(s));
			Console.WriteLine($"sedex adapter on {sHome}");
			while (true)
			{
				// An envelope is taken once it has not been written to for a second: the client writes the data file first.
				foreach (string sFile in Directory.GetFiles(sOutbox, "envl_*").Where(s => File.GetLastWriteTimeUtc(s) < DateTime.UtcNow.AddSeconds(-1)))
				{
					try
					{
						Deliver(sFile, sInbox, sReceipts);
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine(ex);
					}
				}
				await Task.Delay(500);
			}
		}

		private static void Deliver(string sEnvelopeFile, string sInbox, string sReceipts)
		{
			string sDataFile = Path.Combine(Path.GetDirectoryName(sEnvelopeFile), "data_" + Path.GetFileName(sEnvelopeFile).Substring(5));
			string sMessageId = Path.GetFileNameWithoutExtension(sEnvelopeFile).Substring(5);
			XElement envelope = null;
			int nStatus = 100;
			string sInfo = "Message successfully transmitted";
			try
			{
				envelope = XDocument.Load(sEnvelopeFile).Root;
				sMessageId = (string)envelope.Element(Envelope + "messageId") ?? sMessageId;
			}
			catch (Exception)
			{
			}
			string sType = (string)envelope?.Element(Envelope + "messageType");
			if (envelope?.Name != Envelope + "envelope" || sType == null)
			{
				(nStatus, sInfo) = (200, "Invalid envelope");
			}
			else if (!File.Exists(sDataFile))
			{
				(nStatus, sInfo) = (202, "No payload found");
			}
			else if (!Known((string)envelope.Element(Envelope + "senderId")))
			{
				(nStatus, sInfo) = (300, "Unknown sender");
			}
			else if (!envelope.Elements(Envelope + "recipientId").Any() || !envelope.Elements(Envelope + "recipientId").All(r => Known(r.Value)))
			{
				(nStatus, sInfo) = (301, "Unknown recipient");
			}
			Put(Path.Combine(sReceipts, $"receipt_{sMessageId}.xml"), new XElement(Receipt + "receipt", new XAttribute("version", "2.0"),
				new XElement(Receipt + "eventDate", DateTime.Now.ToString("s")), new XElement(Receipt + "statusCode", nStatus), new XElement(Receipt + "statusInfo", sInfo),
				new XElement(Receipt + "messageId", sMessageId), new XElement(Receipt + "messageType", sType ?? "0"), new XElement(Receipt + "messageClass", (string)envelope?.Element(Envelope + "messageClass") ?? "0"),
				new XElement(Receipt + "senderId", (string)envelope?.Element(Envelope + "senderId")), new XElement(Receipt + "recipientId", (string)envelope?.Element(Envelope + "recipientId"))).ToString());
			string sData = nStatus == 202 ? null : File.ReadAllText(sDataFile), sEnvelope = File.ReadAllText(sEnvelopeFile);
			File.Delete(sDataFile);
			File.Delete(sEnvelopeFile);
			Console.WriteLine($"{DateTime.Now:HH:mm:ss} sedex {sMessageId}: {nStatus}");
			if (nStatus == 100)
			{
				if (envelope.Element(Envelope + "loopback") != null)
				{
					// A loopback message comes back to its sender as it was sent.
					Put(Path.Combine(sInbox, Path.GetFileName(sDataFile)), sData);
					Put(Path.Combine(sInbox, Path.GetFileName(sEnvelopeFile)), sEnvelope);
				}
				else
				{
					string sAnswer = Answer(XDocument.Parse(sData).Root);
					string sAnswerId = Guid.NewGuid().ToString("N");
					Put(Path.Combine(sInbox, $"data_{sAnswerId}.xml"), sAnswer);
					Put(Path.Combine(sInbox, $"envl_{sAnswerId}.xml"), new XElement(Envelope + "envelope", new XAttribute("version", "1.0"),
						new XElement(Envelope + "messageId", sAnswerId), new XElement(Envelope + "messageType", sType), new XElement(Envelope + "messageClass", 0),
						new XElement(Envelope + "referenceMessageId", sMessageId), new XElement(Envelope + "senderId", (string)envelope.Element(Envelope + "recipientId")),
						new XElement(Envelope + "recipientId", (string)envelope.Element(Envelope + "senderId")), new XElement(Envelope + "eventDate", DateTime.Now.ToString("s")),
						new XElement(Envelope + "messageDate", DateTime.Now.ToString("s"))).ToString());
				}
			}
		}

		// Participants of the stand-in's directory: every well-formed sedex ID.
		private static bool Known(string sId)
		{
			return Regex.IsMatch(sId ?? string.Empty, @"^T?\d+-[0-9A-Za-z]+-[0-9A-Za-z]+$");
		}

		// The answer of the recipient: the central checks for a delivery of dossiers (Base64 in a wrapper), the UPI register for eCH-0085 requests.
		private static string Answer(XElement data)
		{
			if (data.Name.Namespace == Upi)
			{
				return UpiRegister.Answer(data.ToString());
			}
			XElement dossiers = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data.Value)));
			return new XDocument(PlausexService.Check(dossiers.Element(PlausexService.Dossiers + "infos"), dossiers.Elements(PlausexService.Dossiers + "dossier"), PlausexService.Plausis + "plausis")).ToString();
		}

		// Writes a file under a temporary name and then moves it in place, so no one reads it half written.
		private static void Put(string sPath, string sText)
		{
			string sTemp = Path.Combine(Path.GetDirectoryName(sPath), "tmp_" + Guid.NewGuid().ToString("N"));
			File.WriteAllText(sTemp, sText);
			File.Move(sTemp, sPath, true);
		}
	}
}
