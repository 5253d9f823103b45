using System.IO;
using GsmReader;
using Xunit;

namespace GsmReader.Tests
{
    // Подключение, информация о модеме и опрос сот через имитатор модема
    public class ModemTests
    {
        private const string SIM1 = "{\"ccid\": \"897010210123456789\", \"imsi\": \"250021234567890\"}";
        private const string SIM2 = "{\"ccid\": \"897010210987654321\", \"imsi\": \"250029876543210\"}";

        // Подключение, как в главном окне: порт и скорость из настроек
        private static Modem Connect(string portName, bool twoSIMshow = false)
        {
            Program.settings = new Preferences { portName = portName, twoSIMshow = twoSIMshow };
            Modem modem = new Model().modem;
            modem.portName = Program.settings.portName;
            modem.BaudRate = Program.settings.baudRate;
            modem.Open();
            modem.UpdateModemInfo();
            return modem;
        }

        // Один опрос сот модема с указанным производителем и моделью
        private static CellInfo[] PollOnce(string vendor, string model, string extra = "")
        {
            using (ModemSimulator sim = new ModemSimulator(vendor, model, SIM1, extra: extra))
            {
                Modem modem = Connect(sim.PortName);
                CellInfo[] cells = modem.UpdateCellInfo();
                modem.Close();
                return cells;
            }
        }

        [Fact]
        public void TelitIdentityAndCells()
        {
            using (ModemSimulator sim = new ModemSimulator("Telit", "GL865-DUAL", SIM1))
            {
                Modem modem = Connect(sim.PortName);
                ModemInfo info = modem.info;
                Assert.Equal("Telit GL865-DUAL 1.0 356938035643809 250021234567890 MegaFon",
                    string.Join(" ", info.Vendor, info.Model, info.Software, info.IMEI, info.IMSI, info.Operator));
                CellInfo[] cells = modem.UpdateCellInfo();
                modem.Close();
                Assert.Equal("17 32 1A2B 4C5D -67", string.Join(" ", cells[0].Channel, cells[0].BSIC, cells[0].LAC, cells[0].Cell, cells[0].RSSI));
                Assert.Equal("29 4C5E -79", string.Join(" ", cells[1].Channel, cells[1].Cell, cells[1].RSSI));
            }
        }

        [Fact]
        public void SimcomCellsWithCregFallback()
        {
            using (ModemSimulator sim = new ModemSimulator("SIMCOM_Ltd", "SIMCOM_SIM900", SIM1))
            {
                Modem modem = Connect(sim.PortName);
                // Первый опрос: сота ещё не подтверждена, код соты и LAC из AT+CREG
                CellInfo[] first = modem.UpdateCellInfo();
                Assert.Equal("0017 1A2B 4C5D -67", string.Join(" ", first[0].Channel, first[0].LAC, first[0].Cell, first[0].RSSI));
                CellInfo[] second = modem.UpdateCellInfo();
                modem.Close();
                Assert.Equal("32 1A2B 4C5D", string.Join(" ", second[0].BSIC, second[0].LAC, second[0].Cell));
                Assert.Equal("0029 15 4C5E -79", string.Join(" ", second[1].Channel, second[1].BSIC, second[1].Cell, second[1].RSSI));
            }
        }

        [Fact]
        public void Simcom5320Cells()
        {
            CellInfo[] cells = PollOnce("SIMCOM INCORPORATED", "SIMCOM_SIM5320E");
            Assert.Equal("17 32 6699 19549 -67 30", string.Join(" ", cells[0].Channel, cells[0].BSIC, cells[0].LAC, cells[0].Cell, cells[0].RSSI, cells[0].C2));
            Assert.Equal("29 19550 -79", string.Join(" ", cells[1].Channel, cells[1].Cell, cells[1].RSSI));
        }

        [Fact]
        public void Simcom5320CsqFallback()
        {
            CellInfo[] cells = PollOnce("SIMCOM INCORPORATED", "SIMCOM_SIM5320E", ", \"cell_info\": false");
            Assert.Equal(-67, cells[0].RSSI);
            Assert.Equal("н/д", cells[0].Cell);
        }

        [Fact]
        public void CinterionCells()
        {
            CellInfo[] cells = PollOnce("Cinterion", "BGS2-W");
            Assert.Equal("17 32 1A2B 4C5D -67 33 -105", string.Join(" ", cells[0].Channel, cells[0].BSIC, cells[0].LAC, cells[0].Cell, cells[0].RSSI, cells[0].PWR, cells[0].RxLev));
            Assert.Equal("29 4C5E -79", string.Join(" ", cells[1].Channel, cells[1].Cell, cells[1].RSSI));
        }

        [Fact]
        public void OtherVendorLevelFromCsq()
        {
            CellInfo[] cells = PollOnce("Quectel", "M95");
            Assert.Equal(-67, cells[0].RSSI);
            Assert.Equal("н/д", cells[1].Channel);
        }

        [Fact]
        public void AutomaticPortFindsModem()
        {
            using (ModemSimulator sim = new ModemSimulator("Telit", "GL865-DUAL", SIM1, "/dev/ttyUSB90"))
            {
                Modem modem = Connect("Авто");
                modem.Close();
                Assert.Equal("Telit", modem.info.Vendor);
            }
        }

        [Fact]
        public void MissingPortThrowsModemException()
        {
            Assert.Throws<ModemException>(() => Connect(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    
        [Theory]
        [InlineData(5)]
        [InlineData(1)]
        public void TwoSimsFoundAndSwitched(int switchPin)
        {
            using (ModemSimulator sim = new ModemSimulator("Telit", "GL865-DUAL", SIM1 + "," + SIM2, extra: ", \"switch_pin\": " + switchPin))
            {
                Modem modem = Connect(sim.PortName, true);
                ModemInfo info = modem.info;
                Assert.True(info.isTwoSIMcontrol && info.isTwoSIM && info.isSIM1on);
                Assert.Equal(switchPin, modem.simSwitchPin);
                Assert.True(modem.switchSIM1(false));
                Assert.Equal(0, modem.AtCommand("AT+CIMI", true, "OK", out string[] reply, 100));
                modem.Close();
                Assert.Equal("250029876543210", reply[0]);
            }
        }

        [Fact]
        public void OneSimIsNotTwo()
        {
            using (ModemSimulator sim = new ModemSimulator("Telit", "GL865-DUAL", SIM1))
            {
                Modem modem = Connect(sim.PortName, true);
                modem.Close();
                Assert.True(modem.info.isTwoSIMcontrol);
                Assert.False(modem.info.isTwoSIM);
            }
        }
    }
}
