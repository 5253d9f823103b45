/*
 * Holds user settings with constructor defaults: a SIM choice index, second-SIM visibility, the
 * save folder (the current directory), baud rate 115200 and the port name "Авто".
 */
using System.IO;
using System.Xml.Serialization;

namespace GsmReader
{
    public class Preferences
    {
        public int selectSIMPinStore { get; set; }
        public bool twoSIMshow { get; set; }
        public string folderName { get; set; }
        public int baudRate { get; set; }
        public string portName { get; set; }

        public Preferences()
        {
            selectSIMPinStore = 0;
            twoSIMshow = false;
            folderName = Directory.GetCurrentDirectory();
            baudRate = 115200;
            portName = "Авто";
        }
    }
}
