using System.Xml.Serialization;

// Dieser Quellcode wurde automatisch generiert von xsd, Version=4.6.1055.0.

namespace SOSTAT.Services.PlausexCentral
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ech.ch/xmlns/eCH-0090/2")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ech.ch/xmlns/eCH-0090/2", IsNullable=false)]
public class NewDataSet {
    
    private object[] itemsField;
    
    [System.Xml.Serialization.XmlElementAttribute("envelope", typeof(envelopeType))]
    [System.Xml.Serialization.XmlElementAttribute("receipt", typeof(receiptType))]
    public object[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}
}
