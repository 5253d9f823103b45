using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SerializableGenerics
{
    // Очередь, сохраняемая в XML
    public class SerializableQueue<T> : Queue<T>, IXmlSerializable
    {
        // Сериализатор элемента очереди с именем по типу; один на тип, так как XmlSerializer с
        // XmlRootAttribute не кэшируется и каждый раз создаёт новую сборку
        private static readonly XmlSerializer ItemSerializer = new XmlSerializer(typeof(T), new XmlRootAttribute(SerializableGenerics.GetTypeName(typeof(T))));

        public XmlSchema GetSchema()
        {
            return null;
        }

        // Чтение элементов в порядке записи
        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
                Enqueue((T)ItemSerializer.Deserialize(reader));
            reader.ReadEndElement();
        }

        // Запись элементов от старого к новому
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            foreach (T item in this)
                ItemSerializer.Serialize(writer, item, namespaces);
        }
    }
}
