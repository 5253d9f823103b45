using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SerializableGenerics
{
    // Очередь, сохраняемая в XML
    public class SerializableQueue<T> : Queue<T>, IXmlSerializable
    {
        // Имя элемента очереди
        private static readonly string ItemName = SerializableGenerics.GetTypeName(typeof(T));

        public XmlSchema GetSchema()
        {
            return null;
        }

        // Чтение элементов в порядке записи
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(ItemName));
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
                Enqueue((T)serializer.Deserialize(reader));
            reader.ReadEndElement();
        }

        // Запись элементов от старого к новому
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(ItemName));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            foreach (T item in this)
                serializer.Serialize(writer, item, namespaces);
        }
    }
}
