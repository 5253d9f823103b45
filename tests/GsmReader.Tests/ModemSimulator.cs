using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GsmReader.Tests
{
    // Имитатор модема (stubs/modem_sim.py) на своём псевдотерминале во временной папке
    public sealed class ModemSimulator : IDisposable
    {
        private readonly Process process;
        private readonly string folder;

        // Путь порта
        public readonly string PortName;

        // Конструктор: сценарий с указанным производителем, моделью и SIM
        public ModemSimulator(string vendor, string model, string sims, string portName = null, string extra = "")
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string scenario = Path.Combine(folder, "scenario.json");
            File.WriteAllText(scenario, "{\"vendor\": \"" + vendor + "\", \"model\": \"" + model + "\", \"revision\": \"Revision: 1.0\"," +
                " \"imei\": \"356938035643809\", \"operator\": \"MegaFon\", \"mcc\": \"250\", \"mnc\": \"02\", \"sims\": [" + sims + "]," +
                " \"cells\": [{\"lac\": 6699, \"cell\": 19549, \"bsic\": \"32\", \"channel\": 17, \"level\": -67, \"c1\": \"30\", \"c2\": \"30\"}," +
                " {\"lac\": 6699, \"cell\": 19550, \"bsic\": \"15\", \"channel\": 29, \"level\": -79, \"c1\": \"22\", \"c2\": \"22\"}]" + extra + "}");
            PortName = portName ?? Path.Combine(folder, "modem");
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "modem_sim.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            process = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "modem_sim.py") + " " + PortName + " " + scenario) { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists(PortName); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(PortName);
            Directory.Delete(folder, true);
        }
    }
}
