using System.Xml.Serialization;

namespace SOSTAT.Services.PlausexCentral
{
	/// <summary>
	/// Element loopback of the eCH-0090 envelope: asks the adapter to send the message back.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://www.ech.ch/xmlns/eCH-0090/1")]
	public class envelopeTypeLoopback
	{
		[XmlAttribute]
		public bool authorise { get; set; }
	}

	/// <summary>
	/// Element testData of the eCH-0090 envelope (its content is not read).
	/// </summary>
	[XmlType(Namespace = "http://www.ech.ch/xmlns/eCH-0090/1")]
	public class nameValuePairType
	{
	}
}
