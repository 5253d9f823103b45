/*
 * Checks with xUnit how cell data is parsed, normalized and shown, how hex codes and XML type
 * names are formed, and how measurement history, saved measurements and settings round-trip
 * through files. Each test builds its own objects. The settings test instead points the static
 * file path and settings on Program at temporary values and restores them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GsmReader;
using SerializableGenerics;
using Xunit;

namespace GsmReader.Tests
{
    // Правила разбора и отображения, история, сохранение измерения и настроек
    public class RulesTests
    {
        [Fact]
        public void CellPanelShowsCellInfo()
        {
            CellPanel panel = new CellPanel();
            // Assigning info alone is expected to refill the labels, which are looked up by
            // control name. Channel 17 falls in the GSM-900 range, so the band label is derived
            // from the channel rather than copied.
            panel.info = new CellInfo { RSSI = -70, Channel = "17", BSIC = "32", Cell = "4C5D" };
            Assert.Equal("-70", panel.Controls["lblRxLevel"].Text);
            Assert.Equal("17", panel.Controls["lblChannel"].Text);
            Assert.Equal("GSM-900", panel.Controls["lblGSMBand"].Text);
            Assert.Equal("32", panel.Controls["lblBSIC"].Text);
            Assert.Equal("4C5D", panel.Controls["lblCellID"].Text);
            // Уровень ниже шкалы не выводится
            panel.info = new CellInfo { RSSI = -120 };
            Assert.Equal(string.Empty, panel.Controls["lblRxLevel"].Text);
            // Уровень выше шкалы заполняет полосу
            panel.info = new CellInfo { RSSI = -40 };
            Assert.Equal("-40", panel.Controls["lblRxLevel"].Text);
        }

        /// <summary>
        /// The cases sit on range edges: 124 and 128 bracket a gap where 126 maps to н/д, 512 and
        /// 885 both give GSM-1800, and 0 and 1023 both give EGSM-900. The large values fall into
        /// UMTS ranges, and a non-numeric channel also yields н/д.
        /// </summary>
        [Theory]
        [InlineData("0", "EGSM-900")]
        [InlineData("124", "GSM-900")]
        [InlineData("128", "GSM-850")]
        [InlineData("293", "GSM-450")]
        [InlineData("306", "GSM-480")]
        [InlineData("425", "TGSM-810")]
        [InlineData("438", "GSM-750")]
        [InlineData("512", "GSM-1800")]
        [InlineData("885", "GSM-1800")]
        [InlineData("955", "RGSM-900")]
        [InlineData("1023", "EGSM-900")]
        [InlineData("2937", "UMTS900")]
        [InlineData("10838", "UMTS2100")]
        [InlineData("126", "н/д")]
        [InlineData("н/д", "н/д")]
        public void BandFollowsChannel(string channel, string band)
        {
            Assert.Equal(band, new CellInfo { Channel = channel }.Band);
        }

        [Fact]
        public void NormalizeClearsZeroCodesAndVacantSlots()
        {
            // Every code is in its all-zero or dash form and RSSI is -1, so the slot counts as
            // vacant: the text fields become empty and RSSI is reset to -113.
            CellInfo vacant = new CellInfo { LAC = "0000", Cell = "0000", BSIC = "00", C1 = "-", C2 = "-", Channel = "0", RSSI = -1 };
            vacant.Normalize();
            Assert.Equal(string.Empty, vacant.LAC + vacant.Cell + vacant.BSIC + vacant.C1 + vacant.C2 + vacant.Channel);
            Assert.Equal(-113, vacant.RSSI);
            // Поле "н/д" не даёт считать слот пустым
            CellInfo kept = new CellInfo { Cell = "0000", BSIC = "00", C1 = "-", C2 = "-", Channel = "0", RSSI = 0 };
            kept.Normalize();
            // Because this slot is kept, Channel "0" and RSSI 0 survive unchanged instead of being
            // cleared or reset.
            Assert.Equal("0", kept.Channel);
            Assert.Equal(0, kept.RSSI);
        }

        [Fact]
        public void ConvertParsesHex()
        {
            // Hex digits are read case-insensitively. Eight F digits wrap to -1 in a signed 32-bit
            // int, while a non-hex character or a ninth digit throws ArgumentException.
            Assert.Equal(0x1A2B, Modem.Convert("1A2b"));
            Assert.Equal(0, Modem.Convert(""));
            Assert.Equal(-1, Modem.Convert("FFFFFFFF"));
            Assert.Throws<ArgumentException>(() => Modem.Convert("12G"));
            Assert.Throws<ArgumentException>(() => Modem.Convert("123456789"));
        }

        [Fact]
        public void TypeNamesForXml()
        {
            Assert.Equal("Double", SerializableGenerics.SerializableGenerics.GetTypeName(typeof(double)));
            // Generic names nest recursively: Dictionary, Of, String, then the inner ListOfInt32.
            // Arrays become ArrayOf plus the element name.
            Assert.Equal("DictionaryOfStringListOfInt32", SerializableGenerics.SerializableGenerics.GetTypeName(typeof(Dictionary<string, List<int>>)));
            Assert.Equal("ArrayOfInt32", SerializableGenerics.SerializableGenerics.GetTypeName(typeof(int[])));
            Assert.Equal("StringInt32", SerializableGenerics.SerializableGenerics.GetKeyValuePairName(typeof(string), typeof(int)));
        }

        [Fact]
        public void HistoryKeepsItsSize()
        {
            Model model = new Model();
            // A single reading already gives HISTORY_SIZE entries, so the history is padded up
            // front and the newest level lands at the last index.
            model.AddCells(new[] { new CellInfo { RSSI = -70 } });
            Assert.Equal(Model.HISTORY_SIZE, model.rxLevels.Count);
            Assert.Equal(-70d, model.rxLevels.ToArray()[Model.HISTORY_SIZE - 1]);
        }

        [Fact]
        public void SavedMeasurementReadsBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Model model = new Model();
            model.modem.info.Vendor = "Telit";
            model.AddCells(new[] { new CellInfo { RSSI = -80, Cell = "4C5D" } });
            model.AddCells(new[] { new CellInfo { RSSI = -70, Cell = "4C5E" } });
            // Save is expected to choose the file name itself inside the given folder and return
            // its full path.
            string fileName = model.Save(folder);
            Assert.Equal(folder, Path.GetDirectoryName(fileName));
            Model saved;
            using (FileStream stream = File.OpenRead(fileName))
                saved = (Model)new XmlSerializer(typeof(Model)).Deserialize(stream);
            // The folder is removed only after the using block has closed the stream.
            Directory.Delete(folder, true);
            double[] levels = saved.rxLevels.ToArray();
            Assert.Equal(Model.HISTORY_SIZE, levels.Length);
            // The first slot still holds the -113 filler, while the two readings sit at the end in
            // the order added, -80 then -70.
            Assert.Equal(new[] { -113d, -80d, -70d }, new[] { levels[0], levels[Model.HISTORY_SIZE - 2], levels[Model.HISTORY_SIZE - 1] });
            // Cells holds the latest batch, so its first entry is 4C5E rather than 4C5D.
            Assert.Equal("4C5E", saved.Cells[0].Cell);
            Assert.Equal("Telit", saved.modem.info.Vendor);
        }

        [Fact]
        public void SettingsSaveAndLoad()
        {
            string saved = Program.settingsFile;
            Preferences old = Program.settings;
            // A random temp path replaces the real settings file; the originals kept above are put
            // back in finally.
            Program.settingsFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // The file does not exist yet, so LoadSettings is expected to return defaults
                // whose port name is Авто.
                Assert.Equal("Авто", Program.LoadSettings().portName);
                Program.settings = new Preferences { portName = "/dev/ttyUSB9", baudRate = 9600, folderName = "/tmp", twoSIMshow = true, selectSIMPinStore = 5 };
                Program.SaveSettings();
                Preferences loaded = Program.LoadSettings();
                // Joining all five fields into one string checks the whole round trip in a single
                // assert.
                Assert.Equal("/dev/ttyUSB9 9600 /tmp True 5", string.Join(" ", loaded.portName, loaded.baudRate, loaded.folderName, loaded.twoSIMshow, loaded.selectSIMPinStore));
            }
            finally
            {
                File.Delete(Program.settingsFile);
                Program.settingsFile = saved;
                Program.settings = old;
            }
        }
    }
}
