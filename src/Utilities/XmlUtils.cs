/*
 * Turns an object into XML text and back with XmlSerializer; XmlIgnore keeps BaseConfig.ConfigPath
 * out.
 */
using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    public static class XmlUtils
    {
        public static T LoadFromXMLString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                // A StringWriter reports UTF-16, so the XML declaration says utf-16.
                return writer.ToString();
            }
        }
    }
}
