/*
 * XML-serializable data for mail settings: SMTPConfiguration holds server connection values and
 * SmtpEmail holds one message. Each text property keeps a plain string field but is exposed as
 * CData, converting by cast in both directions on every get and set, so the serializer sees the
 * CData form. Port is an ordinary int.
 */
namespace RennoBex.SMTPConfigurationDialog {
    using System.Xml.Serialization;
    using KonvToolbox;


    /// <summary>
    /// Each class is an anonymous type serialized as a root element named after the class, in no
    /// namespace, and a null root is not written as a nil element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SMTPConfiguration {
        
        private string serverField;
        
        private int portField;
        
        private string userNameField;
        
        /// <summary>
        /// Stored exactly as set; no encryption or decryption happens in this class.
        /// </summary>
        private string encrypted_PasswordField;
        
        /// <summary>
        /// Reading builds a new CData from the field on each get; writing casts the CData back to a
        /// string.
        /// </summary>
        public CData Server {
            get {
                return (CData)this.serverField;
            }
            set {
                this.serverField = (string)value;
            }
        }
        
        /// <summary>
        /// When the element is missing from the XML, Port keeps the int default of 0.
        /// </summary>
        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        public CData UserName {
            get {
                return (CData)this.userNameField;
            }
            set {
                this.userNameField = (string)value;
            }
        }
        
        public CData Encrypted_Password {
            get {
                return (CData)this.encrypted_PasswordField;
            }
            set {
                this.encrypted_PasswordField = (string)value;
            }
        }
    }
    
    /// <summary>
    /// Same pattern as SMTPConfiguration: string fields exposed as CData properties.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class SmtpEmail {
        
        private string fromField;
        
        private string toField;
        
        private string subjectField;
        
        private string bodyField;
        
        /// <summary>
        /// CC and BCC follow the same conversion as the other address fields.
        /// </summary>
        private string ccField;
        
        private string bCCField;
        
        public CData From {
            get {
                return (CData)this.fromField;
            }
            set {
                this.fromField = (string)value;
            }
        }
        
        public CData To {
            get {
                return (CData)this.toField;
            }
            set {
                this.toField = (string)value;
            }
        }
        
        public CData Subject {
            get {
                return (CData)this.subjectField;
            }
            set {
                this.subjectField = (string)value;
            }
        }
        
        public CData Body {
            get {
                return (CData)this.bodyField;
            }
            set {
                this.bodyField = (string)value;
            }
        }
        
        public CData CC {
            get {
                return (CData)this.ccField;
            }
            set {
                this.ccField = (string)value;
            }
        }
        
        public CData BCC {
            get {
                return (CData)this.bCCField;
            }
            set {
                this.bCCField = (string)value;
            }
        }
    }
}
