/*
 * Round-trips objects through XML with DataContractSerializer. Serialize writes an object to an
 * indented string, and Deserialize reads one back as T. Both log failures and return a fallback
 * instead of throwing: an empty string or default(T).
 */
using Evritra.SDKCommon;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Windows.Storage.Streams;
using Evritra.ConnectSDK.Control;
using Evritra.ConnectSDK.EventArgs;
using Evritra.ConnectSDK.Trigger;

using System.Xml;
using Windows.Storage;

namespace Evritra.ConnectSDK
{
    internal class DeserializerHelper
    {
        public static string Serialize<T>(T source)
        {

            // The serializer uses the runtime type rather than T, so a derived object is written
            // with its own contract. A null source throws here, before the try block.
            DataContractSerializer dcs = new DataContractSerializer(source.GetType());

            string result = string.Empty;
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "  ",
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                NewLineOnAttributes = false
            };
            try
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        dcs.WriteObject(writer, source);
                    }
                    // This is read only after the XmlWriter is disposed, because disposal flushes
                    // its buffered output into the StringWriter.
                    result = stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Serialize" + ex.Message);

            }

            return result;
        }
        public static T Deserialize<T>(string rawXml)
        {
            T result = default(T);

            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(rawXml)))
                {
                    // Uses typeof(T), so the XML root must match T's data contract. A null rawXml
                    // makes StringReader throw, and the catch below handles it.
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    result = (T)serializer.ReadObject(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Deserialize" + ex.Message);
            }

            return result;
        }
    }
}
