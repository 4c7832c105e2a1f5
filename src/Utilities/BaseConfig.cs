/*
 * Holds the PLive server settings, written to XML without ConfigPath, with a check that Url,
 * Username and Password are all filled.
 */
using System.Xml.Serialization;

namespace Utilities
{
    public class BaseConfig
    {
        public BaseConfig()
        {
            this.PLive = new PLiveConfig();
        }

        [XmlIgnore]
        public string ConfigPath { get; set; }
        public PLiveConfig PLive { get; set; }

        public bool IsValid()
        {
            // Whitespace-only text counts as empty; PassKey and Cie are not checked.
            return !string.IsNullOrWhiteSpace(PLive.Url) && !string.IsNullOrWhiteSpace(PLive.Username) && !string.IsNullOrWhiteSpace(PLive.Password);
        }

        public override string ToString()
        {
            return JSonConverter.ConvertObjectToJSon(this);
        }
    }
}
