// Stand-in for Evritra's utility services: XML (de)serialization of contract data.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evritra.Modern.Utilities.Services
{
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            using (var text = new StringWriter())
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// Gives null (the default of T) for text that is not a T.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            try
            {
                using (var reader = new StringReader(xml))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
        }
    }
}
