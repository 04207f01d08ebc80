// Stand-in for the clientless agent's XmlSerializationUtil: objects to and from XML; data contracts through the
// DataContractSerializer, other types through the XmlSerializer.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.Util
{
    public class XmlSerializationUtil
    {
        public static XmlSerializationUtil Instance { get; } = new XmlSerializationUtil();

        /// <summary>Reads the object whatever the name and namespace of the document's root element.</summary>
        public T FromXmlWithoutCheckingDataType<T>(string xml)
        {
            var root = XDocument.Parse(xml).Root;
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                if (IsDataContract(typeof(T)))
                    return (T)new DataContractSerializer(typeof(T), root.Name.LocalName, root.Name.NamespaceName).ReadObject(reader);
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(root.Name.LocalName) { Namespace = root.Name.NamespaceName }).Deserialize(reader);
            }
        }

        /// <summary>The object as XML; null for null.</summary>
        public string ToXml(object value)
        {
            if (value == null)
                return null;
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                if (IsDataContract(value.GetType()))
                    new DataContractSerializer(value.GetType()).WriteObject(writer, value);
                else
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
            }
            return text.ToString();
        }

        static bool IsDataContract(Type type) => Attribute.IsDefined(type, typeof(DataContractAttribute), false);
    }
}
