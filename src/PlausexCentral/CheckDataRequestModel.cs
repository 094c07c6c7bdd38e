/*
 * Defines the XML request body for a data check: a root element holding an infos block, split into
 * three sub-blocks of identifying values and totals, followed by the dossier entries. The
 * constructors fill in every nested infos object and an empty dossier array. A newly created model
 * therefore serializes its full infos structure without null checks, and callers only set values.
 */
using System;
using System.Xml.Serialization;

namespace SOSTAT.Services.PlausexCentral
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("checkDataRequest", Namespace = "http://xmlns.sasta.ch/dossiers/15")]
    public class CheckDataRequestModel
    {
        public CheckDataRequestModel()
        {
            Infos = new Infos();
            // Starts as an empty array rather than null. Arrays cannot grow, so callers assign a
            // whole new array to add dossiers.
            Dossiers = new SHSDossierImportServices.ImportModel2.dossiersDossier[0];
        }

        [XmlElement("infos")]
        public Infos Infos { get; set; }

        /// <summary>
        /// XmlElement on an array writes each entry as its own repeated dossier element directly
        /// under the root, with no wrapping element.
        /// </summary>
        [XmlElement("dossier")]
        public SHSDossierImportServices.ImportModel2.dossiersDossier[] Dossiers { get; set; }
    }

    [Serializable]
    public class Infos
    {
        public Infos()
        {
            FFSInfos = new FFSInfos();
            ExpInfos = new ExpInfos();
            DossierInfos = new DossierInfos();
        }

        [XmlElement("ffsInfos")]
        public FFSInfos FFSInfos { get; set; }

        [XmlElement("expInfos")]
        public ExpInfos ExpInfos { get; set; }

        [XmlElement("dossiersInfos")]
        public DossierInfos DossierInfos { get; set; }

    }

    [Serializable]
    public class FFSInfos
    {
        [XmlElement("ffsId")]
        public string FFSId { get; set; }

        [XmlElement("ffsVersion")]
        public string FFSVersion { get; set; }
    }

    [Serializable]
    public class ExpInfos
    {
        [XmlElement("exportId")]
        public string ExportId { get; set; }

        [XmlElement("sedexId")]
        public string SedexId { get; set; }

        [XmlElement("feedbackSprache")]
        public string FeedbackSprache { get; set; }

        /// <summary>
        /// A non-nullable int is always written, as 0 when unset.
        /// </summary>
        [XmlElement("erhebungsjahr")]
        public int Erhebungsjahr { get; set; }

        /// <summary>
        /// DataType "date" writes only the date part, so any time of day in the value is dropped.
        /// </summary>
        [XmlElement("exportDatum", DataType = "date")]
        public DateTime ExportDatum { get; set; }

        [XmlElement("istProd")]
        public string IstProd { get; set; }

        [XmlElement("vollLieferung")]
        public string VollLieferung { get; set; }
    }

    [Serializable]
    public class DossierInfos
    {
        /// <summary>
        /// The totals are strings, so they are written exactly as set, and the element is left out
        /// when the value is null.
        /// </summary>
        [XmlElement("totDossiers")]
        public string TotalDossiers { get; set; }

        [XmlElement("totAnfangszustaende")]
        public string TotalAnfangszustaende { get; set; }

        [XmlElement("totStichtagszustaende")]
        public string TotalStichtagzustaende { get; set; }
    }
}
