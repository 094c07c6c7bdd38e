using System.Xml.Serialization;

// Dieser Quellcode wurde automatisch generiert von xsd, Version=4.6.1055.0.

namespace SOSTAT.Services.PlausexCentral
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ech.ch/xmlns/eCH-0090/2")]
[System.Xml.Serialization.XmlRootAttribute("receipt", Namespace="http://www.ech.ch/xmlns/eCH-0090/2", IsNullable=false)]
public class receiptType {
    
    private System.DateTime eventDateField;
    
    private int statusCodeField;
    
    private string statusInfoField;
    
    private string messageIdField;
    
    private int messageTypeField;
    
    private int messageClassField;
    
    private string senderIdField;
    
    private string recipientIdField;
    
    private string versionField;
    
    public System.DateTime eventDate {
        get {
            return this.eventDateField;
        }
        set {
            this.eventDateField = value;
        }
    }
    
    public int statusCode {
        get {
            return this.statusCodeField;
        }
        set {
            this.statusCodeField = value;
        }
    }
    
    public string statusInfo {
        get {
            return this.statusInfoField;
        }
        set {
            this.statusInfoField = value;
        }
    }
    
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
