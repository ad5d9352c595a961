/*
 * Wraps one XmlSerializer, built for a single certificate type, to write an object to a named XML
 * file and read it back.
 */
namespace CertificateXmlSerialization
{
    public class CertificateSerializer
    {
        private System.Xml.Serialization.XmlSerializer serializer;

        public CertificateSerializer(System.Type certificateType)
        {
            serializer = new System.Xml.Serialization.XmlSerializer(certificateType);
        }

        /// <summary>
        /// StreamWriter creates or overwrites the file, and disposing it flushes the XML.
        /// </summary>
        public void Serialize(object certificate, string fileName)
        {
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName))
            {
                serializer.Serialize(writer, certificate);
            }
        }

        /// <summary>
        /// The caller must cast the result to the type given to the constructor.
        /// </summary>
        public object Deserialize(string fileName)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(fileName))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
