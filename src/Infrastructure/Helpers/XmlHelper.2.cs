using SOSTAT.Services.Properties;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SOSTAT.Services.Infrastructure.Helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// The XML is written to a string, so the UTF8 setting does not change the encoding. The
        /// declaration still reports the StringWriter's encoding, utf-16.
        /// </summary>
        public static string Serialize<T>(T data, XmlRootAttribute root, XmlSerializerNamespaces ns)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), root);
            string result = "";
            using (StringWriter textWriter = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    xmlSerializer.Serialize(xmlWriter, data, ns);
                    // The result is read before the writer is disposed, so content still held in
                    // the writer's buffer may be missing from it.
                    result = textWriter.ToString();
                }
            }
            return result;
        }

		/// <summary>
		/// Throws IDS_UPI_SEDEX_INVALID_RESPONSE when the document root is not ns + sRootElement.
		/// Malformed XML throws from XDocument.Parse.
		/// </summary>
		public static T Deserialize<T>(string sXmlContent, XNamespace ns, string sRootElement)
		{
			T oRet = Activator.CreateInstance<T>();
			XDocument xResponseDoc = XDocument.Parse(sXmlContent);
			XElement xResponse = xResponseDoc.Element(ns + sRootElement);
			if(xResponse ==null)
			{
				throw new Exception(Resources.IDS_UPI_SEDEX_INVALID_RESPONSE);
			}

			XmlRootAttribute xmlRoot = new XmlRootAttribute(sRootElement);
			xmlRoot.ElementName = sRootElement;
			xmlRoot.Namespace = ns.ToString();
			var oSerializer = new XmlSerializer(typeof(T), xmlRoot);

			using (var oSR = new StringReader(xResponse.ToString()))
			{
				// The instance created by Activator at the start is always replaced here, so T
				// still needs a public parameterless constructor.
				oRet = (T)oSerializer.Deserialize(oSR);
			}

			return oRet;
		}
	}
}
