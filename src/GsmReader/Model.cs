using System;
using System.IO;
using System.Xml.Serialization;

using SerializableGenerics;

namespace GsmReader
{
    // Класс исключения GSM-модуля
    public class ModemException : Exception
    {
        public ModemException(string message) : base(message) { }

        public ModemException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class Model
    {
        // Размер истории уровня сигнала
        public const int HISTORY_SIZE = 120;

        // GSM-модуль
        public Modem modem { get; set; }

        // Соседние базовые станции
        public CellInfo[] Cells { get; set; }

        // История уровня сигнала
        public SerializableQueue<double> rxLevels { get; set; }

        // Конструктор
        public Model()
        {
            modem = new Modem();
            // Matches the default baud rate in Preferences.
            modem.BaudRate = 115200;

            rxLevels = new SerializableQueue<double>();
            // History starts full: HISTORY_SIZE samples at -113, the same floor CellInfo uses as
            // its default RSSI.
            for (int i = 0; i < Model.HISTORY_SIZE; i++)
                rxLevels.Enqueue(-113d);
        }

        // Новый результат опроса: соты и уровень обслуживающей соты в историю
        public void AddCells(CellInfo[] cells)
        {
            Cells = cells;
            rxLevels.Enqueue(cells[0].RSSI);
            rxLevels.Dequeue();
        }

        // Сохранение измерения в новый файл папки, названный по дате и времени
        public string Save(string folderName)
        {
            string fileName = Path.Combine(folderName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".xml");
            XmlSerializer serializer = new XmlSerializer(typeof(Model));
            using (FileStream stream = new FileStream(fileName, FileMode.CreateNew))
                serializer.Serialize(stream, this);
            return fileName;
        }
    }
}
