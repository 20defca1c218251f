/*
 * Converts RSA key parameters to bytes and back by serializing the RSAParameters struct to XML
 * with XmlSerializer and encoding that text as UTF-16. Any private fields that are set are
 * included, and FromByteArray expects exactly the UTF-16 XML that ToByteArray produces.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Evvavan.Model.Extensions
{
    public static class RsaParameterExtensions
    {
        public static byte[] ToByteArray(this RSAParameters parameter)
        {
            using (var sw = new StringWriter())
            {
                var xs = new XmlSerializer(typeof(RSAParameters));
                xs.Serialize(sw, parameter);

                string xmlstring = sw.ToString();
                return Encoding.Unicode.GetBytes(xmlstring);
            }
        }

        public static RSAParameters FromByteArray(this byte[] parameterBytes)
        {
            using (var sr = new StringReader(Encoding.Unicode.GetString(parameterBytes)))
            {
                var xs = new XmlSerializer(typeof(RSAParameters));
                return (RSAParameters)xs.Deserialize(sr);
            }
        }
    }
}
