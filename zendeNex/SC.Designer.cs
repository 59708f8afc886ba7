namespace zendeNex {
    using System.Xml.Serialization;

    [XmlRoot]
    public class sc {
        
        [XmlElementAttribute("signOut", typeof(signOutType)),
         XmlElementAttribute("endFileTransfer", typeof(endFileTransferType)),
         XmlElementAttribute("endTransfer", typeof(endTransferType)),
         XmlElementAttribute("fileTransferChunk", typeof(fileTransferChunkType)),
         XmlElementAttribute("initFileTransfer", typeof(initFileTransferType)),
         XmlElementAttribute("initTransfer", typeof(initTransferType)),
         XmlElementAttribute("patch", typeof(patchType)),
         XmlElementAttribute("signIn", typeof(signInType)),
         XmlElementAttribute("activate", typeof(activateDeviceType)),
         XmlElementAttribute("signUp", typeof(signUpType)),
         XmlElementAttribute("cancel", typeof(cancelType))
        ]
        public commandRequestType Request;
        
        [XmlElementAttribute("initFileTransferResp", typeof(initFileTransferResponseType)),
         XmlElementAttribute("response", typeof(responseType))
        ]
        public commandResponseType Response;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version;
    }
    
    public class commandResponseType {
        
        public string respId;
        
        public string respCode;
    }
    
    public class commandRequestType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
        public string cmdId;
    }
    
    public class version {
        
        public string number;
        
        public string target;
    }
    
    public class capabilities {

        [System.Xml.Serialization.XmlElementAttribute("feature")]
        public feature[] feature;
    }
    
    public class signUpType : commandRequestType {

        public appTokenType appToken;

        public string username;
        
        public string password;

        public string phoneNumber;
        
        public string carrier;
        
        public string firstName;
        
        public string lastName;
    }
    
    public class cancelType : commandRequestType {
        
        public appTokenType appToken;

        public string username;

        public string password;

        public string phoneNumber;
    }

    public class activateDeviceType : commandRequestType {
        
        public string activationCode;
    }
    
    public class signInType : commandRequestType {
        
        public appTokenType appToken;

        public string username;
        
        public string password;

        public string phoneNumber;
    }
    
    public class signOutType : commandRequestType {
    }
    
    public class patchType : commandRequestType {
        
        public appTokenType appToken;
    }
    
    public class initTransferType : commandRequestType {
        
        public string numFiles;
        
        public destinationType destination;

        public string message;
    }
    
    public class initFileTransferType : commandRequestType {
        
        public string fileId;
        
        public string fileLength;
        
        public string processType;
    }
    
    public class initFileTransferResponseType : commandResponseType {
        
        public string offset;
    }
    
    public class fileTransferChunkType : commandRequestType {
        
        public string offset;
        
        public string chunkName;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int chunkLength;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string filename;
    }
    
    public class endFileTransferType : commandRequestType {
        
        public hashType fileHash;
    }
    
    public class endTransferType : commandRequestType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string terminationCode;
    }
    
    public class responseType : commandResponseType {
    }
    
    public class destinationType {
        
        [System.Xml.Serialization.XmlArrayAttribute()]
        public string[] email;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName;
    }
    
    public class appTokenType {
        
        public static appTokenType Invalid = new appTokenType();

        public version version;
        
        public string key;
    }
    
    public class hashType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hashFunc;
        
        [System.Xml.Serialization.XmlTextAttribute(DataType="base64Binary")]
        public byte[] Value;
    }
}
