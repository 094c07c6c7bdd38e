/*
 * Maps the XML reply of the data check for deserialization. The reply holds a status block and a
 * plausis block. The plausis block carries attributes, a board of phases with their stages, and a
 * flat list of plausi findings. Elements are bound to several different XML namespaces. An
 * incoming element whose namespace does not match its attribute is skipped by the serializer as
 * unknown, and the property keeps its default instead of causing a failure.
 */
using System;

namespace SOSTAT.Services.PlausexCentral
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("checkDataResponse", Namespace = "http://xmlns.sasta.ch/checkdata/16")]
    public class CheckDataResponseModel
    {
        [System.Xml.Serialization.XmlElementAttribute("status")]
        public WebServiceStatus Status { get; set; }

        /// <summary>
        /// IsNullable = true maps a nil plausis element to null instead of an empty object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("plausis", IsNullable = true)]
        public ResponsePlausis Plausis { get; set; }
    }

    /// <summary>
    /// The status type sits in its own type namespace, separate from the response root.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/commons/16")]
    public class WebServiceStatus
    {
        /// <summary>
        /// Success is kept as text, not bool, so whatever value arrives is read without a
        /// conversion step.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("success")]
        public string Success { get; set; }

        /// <summary>
        /// A non-numeric statusCode makes deserialization throw, because the property is an int.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("statusCode")]
        public int StatusCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("statusText")]
        public string StatusText { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/checkdata/16")]
    public class ResponsePlausis
    {
        /// <summary>
        /// Datum, PlausiVersion and ExportId are attributes of the plausis element, not child
        /// elements. Datum is parsed in XML dateTime format.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("datum")]
        public System.DateTime Datum { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("plausiVersion")]
        public string PlausiVersion { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("exportId")]
        public string ExportId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("board", Namespace = "http://xmlns.sasta.ch/plausis/15")]
        public Board Board { get; set; }

        /// <summary>
        /// Each repeated plausi element sits directly inside plausis with no wrapper and becomes
        /// one array entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("plausi", Namespace = "http://xmlns.sasta.ch/plausis/15")]
        public Plausi[] Plausis { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/plausis/15")]
    public class Board
    {
        /// <summary>
        /// Each repeated phasen element becomes one Phase. IsNullable = false means null entries
        /// are left out when writing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("phasen", Namespace = "http://xmlns.sasta.ch/plausis/15", IsNullable = false)]
        public Phase[] Phasen { get; set; }

        /// <summary>
        /// XmlIgnore keeps this value out of reading and writing, so it is only set by code.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DataFilename { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/plausis/15")]
    public class Plausi
    {
        [System.Xml.Serialization.XmlElementAttribute("shFremdId")]
        public string ShFremdId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("neubezug")]
        public string Neubezueger { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("plausiNr")]
        public string PlausiNr { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("variabelNr")]
        public string VariableNr { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("meldung")]
        public string Meldung { get; set; }

        /// <summary>
        /// PhaseNr and EtappeNr use the same element names as in Phase and Etappe.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("phaseNr")]
        public string PhaseNr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("etappeNr")]
        public string EtappeNr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("hilfe_id")]
        public string HilfeId { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/plausis/15")]
    public class Phase
    {
        [System.Xml.Serialization.XmlElementAttribute("phaseNr")]
        public string PhaseNr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("phaseStatus")]
        public string PhaseStatus { get; set; }

        /// <summary>
        /// Each repeated etappen element inside a phase becomes one Etappe.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("etappen", Namespace = "http://xmlns.sasta.ch/plausis/15", IsNullable = false)]
        public Etappe[] Etappen { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://xmlns.sasta.ch/plausis/15")]
    public class Etappe
    {
        [System.Xml.Serialization.XmlElementAttribute("etappeNr")]
        public string EtappeNr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("etappeStatus")]
        public string EtappeStatus { get; set; }
    }
}
