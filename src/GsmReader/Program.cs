using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GsmReader
{
    public static class Program
    {
        // Настройки программы
        public static Preferences settings = new Preferences();

        // Файл настроек рядом с программой
        public static string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

        // Точка входа
        [STAThread]
        public static void Main()
        {
            settings = LoadSettings();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }

        // Чтение настроек; без файла - настройки по умолчанию
        public static Preferences LoadSettings()
        {
            if (!File.Exists(settingsFile))
                return new Preferences();
            XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
            using (FileStream stream = File.OpenRead(settingsFile))
                return (Preferences)serializer.Deserialize(stream);
        }

        // Запись настроек
        public static void SaveSettings()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
            using (FileStream stream = File.Create(settingsFile))
                serializer.Serialize(stream, settings);
        }
    }
}
