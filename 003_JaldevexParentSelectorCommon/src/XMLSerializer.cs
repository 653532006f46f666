using System;
using System.IO;
using System.Xml.Serialization;

namespace Jaldevex.ParentSelectorCommon
{
    public static class XMLSerializer
    {
        public static string Serialize(object obj, Type type)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static object Deserialize(string xml, Type type)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
