/*
 * Turns an object into XML text or bytes with an XmlSerializer built for the given type, and turns
 * text back into an object. When deserializing, text that is not XML, or not XML of that type,
 * gives null instead of an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Jaldevex.ParentSelectorCommon
{
    public static class XMLSerializer
    {
        public static string Serialize(object obj, Type type)
        {
            // Because a StringWriter reports a UTF-16 encoding, the XML declaration in the text
            // says utf-16.
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static byte[] SerializeToBytes(object obj, Type type)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlSerializer(type).Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The object that the XML holds, or null when the text is not XML of that type.
        /// </summary>
        public static object Deserialize(string xml, Type type)
        {
            try
            {
                // The xml must not be null, because StringReader throws ArgumentNullException for
                // null and that exception is not caught. An empty string fails as XML and gives
                // null.
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    // CanDeserialize looks only at the root element. A root of another name gives
                    // null without any attempt to read the rest.
                    return serializer.CanDeserialize(reader) ? serializer.Deserialize(reader) : null;
                }
            }
            catch (XmlException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                // Deserialize wraps errors in the content, such as a value that does not fit a
                // member, in InvalidOperationException.
                return null;
            }
        }
    }
}
