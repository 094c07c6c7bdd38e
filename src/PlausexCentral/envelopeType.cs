using System.Xml.Serialization;

// Dieser Quellcode wurde automatisch generiert von xsd, Version=4.6.1055.0.

namespace SOSTAT.Services.PlausexCentral
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ech.ch/xmlns/eCH-0090/1")]
[System.Xml.Serialization.XmlRootAttribute("envelope", Namespace="http://www.ech.ch/xmlns/eCH-0090/1", IsNullable=false)]
public class envelopeType {
    
    private string messageIdField;
    
    private int messageTypeField;
    
    private int messageClassField;
    
    private string referenceMessageIdField;
    
    private string senderIdField;
    
    private string recipientIdField;
    
    private string eventDateField;
    
    private string messageDateField;
    
    private envelopeTypeLoopback[] loopbackField;
    
    private nameValuePairType[] testDataField;
    
    private string versionField;
    
    public string messageId {
        get {
            return this.messageIdField;
        }
        set {
            this.messageIdField = value;
        }
    }
    
    public int messageType {
        get {
            return this.messageTypeField;
        }
        set {
            this.messageTypeField = value;
        }
    }
    
    public int messageClass {
        get {
            return this.messageClassField;
        }
        set {
            this.messageClassField = value;
        }
    }
    
    public string referenceMessageId {
        get {
            return this.referenceMessageIdField;
        }
        set {
            this.referenceMessageIdField = value;
        }
    }
    
    public string senderId {
        get {
            return this.senderIdField;
        }
        set {
            this.senderIdField = value;
        }
    }
    
    public string recipientId {
        get {
            return this.recipientIdField;
        }
        set {
            this.recipientIdField = value;
        }
    }
    
    public string eventDate {
        get {
            return this.eventDateField;
        }
        set {
            this.eventDateField = value;
        }
    }
    
    public string messageDate {
        get {
            return this.messageDateField;
        }
        set {
            this.messageDateField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("loopback")]
    public envelopeTypeLoopback[] loopback {
        get {
            return this.loopbackField;
        }
        set {
            this.loopbackField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("testData")]
    public nameValuePairType[] testData {
        get {
            return this.testDataField;
        }
        set {
            this.testDataField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
}
}
