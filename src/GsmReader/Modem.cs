/*
 * Drives a GSM modem over a serial port with AT commands and turns its replies into modem details
 * and per-cell radio readings. Every exchange goes through AtCommand, which writes a command,
 * optionally skips lines until the echo, and collects reply lines until one starts with an
 * expected prefix. It reads characters one at a time through ReadLine, with deadlines scaled to
 * the baud rate. Open must run first to pick and open a port and turn echo on. UpdateModemInfo
 * then identifies the vendor and model, which UpdateCellInfo uses to pick a vendor-specific reader
 * that fills a seven-entry CellInfo array; the SIM methods switch slots by toggling a GPIO pin
 * between detach and reattach commands and comparing card IDs read before and after.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace GsmReader
{
  /// <summary>
  /// All methods share one SerialPort plus the vendor and oldcellid fields, and none of them take a
  /// lock, so overlapping calls from two threads would interleave commands on the same line.
  /// </summary>
  public class Modem
  {
    /// <summary>
    /// UNKNOWN is the first member and so the default of the vendor field; UpdateCellInfo uses the
    /// CSQ-only reader for it until UpdateModemInfo recognises a maker.
    /// </summary>
    public enum Vendors { UNKNOWN, CINTERION, SIMCOM, TELIT };
    /// <summary>
    /// Native lookup that Open calls with a device description; its result is treated as a COM port
    /// number, with -1 meaning no such device was found.
    /// </summary>
    [DllImport("qdl-dll.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int getPortNumber(string str);
    /// <summary>
    /// These overloads wrap a single expected prefix in an array or drop the collected lines, and
    /// return the same index-or-minus-one code as the full version.
    /// </summary>
    public int AtCommand(String command, bool wait, string check, out string[] responce, int bytes)
    {
      return AtCommand(command, wait, new string[] { check }, out responce, bytes);
    }
    public int AtCommand(string command, bool wait, string check, int bytes)
    {
      string[] res;
      return AtCommand(command, wait, new string[] { check }, out res, bytes);
    }
    public int AtCommand(string command, bool wait, string[] check, int bytes)
    {
      string[] res;
      return AtCommand(command, wait, check, out res, bytes);
    }
    /// <summary>
    /// Returns the index of the first entry of check that a reply line starts with, so the order of
    /// check decides which prefix wins, or -1 on timeout or any I/O exception. responce holds the
    /// lines read so far, including the matching final line, and is null only when the write fails.
    /// bytes sizes the wait as bytes*20000/BaudRate + 100 ms: 300 bytes at 115200 baud gives 52 +
    /// 100 = 152 ms.
    /// </summary>
    public int AtCommand(string command, bool wait, string[] check, out string[] responce, int bytes)
    {
      List<string> buffer = new List<string>();
      string sz;
      DateTime timeout;
      int remaining;
      string echo;
      try
      {
        // Старые данные сбрасываются; ReadExisting под Mono ждёт данных бесконечно при пустом буфере
        serial.DiscardInBuffer();
        // Allows twice the transmit time of the command at 10 bits per character (20000/baud ms
        // per character) plus 10 ms; at 115200 baud the two characters of "AT" give 0 after
        // truncation, plus 10 = 10 ms.
        serial.WriteTimeout = (int)(command.Length * 20000.0 / serial.BaudRate) + 10;
        // WriteLine appends the port's NewLine, which Open sets to a carriage return, so each
        // command goes out terminated by CR.
        serial.WriteLine(command);
      }
      catch (Exception)
      {
        responce = null;
        return -1;
      }
      finally
      {
        // Runs on success and on failure, so later writes are not held to this command-specific
        // limit.
        serial.WriteTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;
      }
      // This deadline covers only the echo phase; it is computed again once the echo has been
      // seen, so the echo and the reply each get the full budget.
      timeout = DateTime.Now.AddMilliseconds(bytes * 20000.0 / serial.BaudRate + 100);
      if (wait)
      {
        // Lines are skipped until one ends with the command minus its first character, so an echo
        // whose first character was lost or altered still matches. This depends on echo being on,
        // which Open sets with ATE1; if no echo arrives, the call times out with -1.
        echo = command.Substring(1);
        do
        {
          try
          {
            // remaining is recomputed on each pass, so a stream of short lines cannot stretch the
            // wait beyond the deadline.
            remaining = (int)(timeout - DateTime.Now).TotalMilliseconds;
            if (remaining <= 0)
            {
              responce = buffer.ToArray();
              return -1;
            }
            sz = ReadLine(remaining);
          }
          catch (Exception)
          {
            responce = buffer.ToArray();
            return -1;
          }
        } while (!sz.EndsWith(echo));
      }
      timeout = DateTime.Now.AddMilliseconds(bytes * 20000.0 / serial.BaudRate + 100);
      while (true)
      {
        try
        {
          remaining = (int)(timeout - DateTime.Now).TotalMilliseconds;
          if (remaining <= 0)
          {
            responce = buffer.ToArray();
            return -1;
          }
          sz = ReadLine(remaining);
        }
        catch (Exception)
        {
          responce = buffer.ToArray();
          return -1;
        }
        // ReadLine stops at either CR or LF, so each CR LF pair yields an empty line after the
        // real one; empty lines are dropped and never tested against check.
        if (sz != string.Empty)
        {
          buffer.Add(sz);
          // Prefixes are tried in array order against each line; with { "OK", "ERROR", "+CME
          // ERROR" } a line "+CME ERROR: 10" returns 2, because it does not start with "ERROR".
          for (int i = 0; i < check.Length; i++)
            if (sz.StartsWith(check[i]))
            {
              serial.ReadTimeout = SerialPort.InfiniteTimeout;
              responce = buffer.ToArray();
              return i;
            }
        }
      }
    }
    /// <summary>
    /// Builds one line from single ReadChar calls under an overall deadline and returns it without
    /// its CR or LF. Each ReadChar gets only the time still left, so the total wait stays within
    /// timeout. When the deadline passes first it throws TimeoutException, and ReadTimeout is set
    /// back to infinite both on return and on timeout.
    /// </summary>
    private string ReadLine(int timeout)
    {
      int c = -1;
      StringBuilder buf = new StringBuilder();
      DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
      int remaining;
      try
      {
        while ((remaining = (int)(deadline - DateTime.Now).TotalMilliseconds) > 0)
        {
          serial.ReadTimeout = remaining;
          c = serial.ReadChar();
          if (c == '\r' || c == '\n')
          {
            serial.ReadTimeout = SerialPort.InfiniteTimeout;
            return buf.ToString();
          }
          buf.Append((char)c);
        }
        serial.ReadTimeout = SerialPort.InfiniteTimeout;
        throw new TimeoutException();
      }
      catch (TimeoutException)
      {
        serial.ReadTimeout = SerialPort.InfiniteTimeout;
        throw;
      }
    }
    /// <summary>
    /// Polling budget in milliseconds for every cell reader. Within this class only the BaudRate
    /// setter assigns it, so until then it is 0 and the readers' polling loops end without sending
    /// a command.
    /// </summary>
    [XmlIgnore]
    public int MaxTimeout { get; set; }
    private SerialPort serial { get; set; }
    [XmlIgnore]
    public String portName { get; set; }
    /// <summary>
    /// Modem details filled by UpdateModemInfo, with the IMSI also refreshed by
    /// TelitUpdateCellInfo. This is the only public property here without XmlIgnore, so it is the
    /// one part of the state an XmlSerializer writes.
    /// </summary>
    public ModemInfo info { get; set; }
    /// <summary>
    /// Set only by UpdateModemInfo from the +GMI reply, and read there and in UpdateCellInfo.
    /// </summary>
    private Vendors vendor;
    /// <summary>
    /// Setting the rate also scales MaxTimeout as 2000 + 4800000/rate ms: 115200 baud gives 2000 +
    /// 41 = 2041 ms, and 9600 baud gives 2500 ms.
    /// </summary>
    [XmlIgnore]
    public Int32 BaudRate
    {
      set
      {
        serial.BaudRate = value;
        MaxTimeout = 2000 + 4800000 / value;
      }
      get
      {
        return serial.BaudRate;
      }
    }
    /// <summary>
    /// Open passes portName directly to the SerialPort unless it is the automatic-selection value,
    /// so portName has to be assigned before Open.
    /// </summary>
    public Modem()
    {
      portName = string.Empty;
      serial = new SerialPort();
      info = new ModemInfo();
    }
    /// <summary>
    /// Picks a port, opens it at the BaudRate already set and wakes the modem. Every failure,
    /// including the echo timeout below, is wrapped in a ModemException that keeps the original
    /// message. A port that is already open is closed first, so calling Open again reconnects.
    /// </summary>
    public void Open()
    {
      try
      {
        if (serial.IsOpen)
        {
          serial.Close();
        }

        // These settings are made before any Open below, so both the probing and the final
        // connection raise DTR and RTS and end commands with CR.
        serial.DtrEnable = true;
        serial.RtsEnable = true;
        serial.NewLine = "\r";
        #region //определение COM порта
        // For the automatic-selection value the port is located through the native lookup, or by
        // probing every port if the lookup finds nothing.
        if (portName.Equals("Авто"))
        {
          int p1, p2;
          string[] portNames;
          // The native number is read before and after the port list is taken, and the pair is
          // repeated until both readings agree, so the list is matched against a number that did
          // not change meanwhile.
          do
          {
            p1 = getPortNumber("SimTech HS-USB AT Port 9000");
            portNames = SerialPort.GetPortNames();
            p2 = getPortNumber("SimTech HS-USB AT Port 9000");
          } while (p1 != p2);

          if (p1 != -1)
          {
            string foundPort = "";
            // Only names ending in COM plus digits are compared, by number and ignoring case; a
            // lookup result of 7 selects the entry "COM7". If no name matches, COM1 is used.
            for (int i = 0; i < portNames.Length; i++)
              if (Regex.Match(portNames[i], @"COM(\d+)$", RegexOptions.IgnoreCase) is Match match &&
                  match.Success && int.TryParse(match.Groups[1].Value, out int val) && val == p1)
              {
                foundPort = portNames[i];
                break;
              }
            if (foundPort.Length > 0) serial.PortName = foundPort;
            else serial.PortName = "COM1";
          }
          else
          {
            string foundPort = "";
            // Each port that opens is sent AT up to five times. The inner break only ends those
            // retries, so the scan continues and a later responding port replaces an earlier one.
            // Ports that fail to open are skipped, and each probed port is closed again so the
            // final Open below can reopen the chosen one.
            for (int i = 0; i < portNames.Length; i++)
            {
              serial.PortName = portNames[i];
              try
              {
                serial.Open();
              }
              catch (Exception)
              {
                continue;
              }
              // wait is false because echo may still be off at this point; a 10-byte budget gives
              // about 10*20000/115200 + 100 ≈ 102 ms per try at 115200 baud.
              for (int j = 0; j < 5; j++)
                if (AtCommand("AT", false, "OK", 10) == 0)
                {
                  foundPort = portNames[i];
                  break;
                }
              if (serial.IsOpen) serial.Close();
            }
            if (foundPort.Length > 0) serial.PortName = foundPort;
            else serial.PortName = "COM1";
          }
        }
        else serial.PortName = portName;
        #endregion
        serial.Open();
        // Up to five AT commands give the modem a chance to answer before ATE1. Their results are
        // not checked, so only ATE1 decides whether Open succeeds.
        for (int i = 0; i < 5; i++)
          if (AtCommand("AT", false, "OK", 10) == 0)
          {
            break;
          }
        // ATE1 turns echo on, and every later call with wait set to true relies on that echo to
        // find where its reply starts.
        if (AtCommand("ATE1", false, "OK", 50) == -1)
          throw new ModemException("Превышено время ожидания ответа от модема");
      }
      catch (Exception e)
      {
        // A ModemException raised inside the try is also wrapped again here; the message is
        // carried over either way.
        throw new ModemException(e.Message, e);
      }
    }
    public void Close()
    {
      serial.Close();
    }
    /// <summary>
    /// Parses up to eight hex digits of either case into an int by shifting four bits per digit:
    /// "1A3F" gives 6719, "" gives 0, and "FFFFFFFF" gives -1 because the top bit lands in the
    /// sign. Longer input, or any other character, throws ArgumentException carrying the input.
    /// </summary>
    public static int Convert(string str)
    {
      int r = 0;
      int res = 0;
      if (str.Length > 8) throw new ArgumentException(str);
      while (r < str.Length)
      {
        res <<= 4;
        if (str[r] >= '0' && str[r] <= '9')
          res += str[r] - '0';
        else if (str[r] >= 'A' && str[r] <= 'F')
          res += 10 + str[r] - 'A';
        else if (str[r] >= 'a' && str[r] <= 'f')
          res += 10 + str[r] - 'a';
        else throw new ArgumentException(str);
        r++;
      }
      return res;
    }
    /// <summary>
    /// Decimal parse with a fallback: a leading sign is accepted, and any failure returns defval.
    /// </summary>
    private int Parse(string str, int defval)
    {
      return Parse(str, defval, false);
    }
    /// <summary>
    /// In hex mode, Convert's ArgumentException becomes defval. Convert has no sign handling, so
    /// "-5" gives defval here, while the decimal branch returns -5.
    /// </summary>
    private int Parse(string str, int defval, bool hex)
    {
      int res;
      if (hex)
      {
        try
        {
          res = Modem.Convert(str);
        }
        catch (ArgumentException)
        {
          res = defval;
        }
      }
      else
      {
        if (int.TryParse(str, out res))
          return res;
        else
          return defval;
      }
      return res;
    }
    /// <summary>
    /// Chooses the reader by the vendor that UpdateModemInfo found, and reads info.Model from that
    /// method too: SIMCOM models whose name contains 5320 use the AT+CCINFO reader, and other
    /// SIMCOM models use the AT+CENG reader. For a non-empty result the serving cell ID is kept in
    /// oldcellid for the next AT+CENG read. A null or empty result returns null and leaves
    /// oldcellid unchanged.
    /// </summary>
    public CellInfo[] UpdateCellInfo()
    {
      CellInfo[] cell = null;
      switch (vendor)
      {
        case Vendors.CINTERION:
          {
            cell = CinterionUpdateCellInfo();
            break;
          }
        case Vendors.SIMCOM:
          {
            if (info.Model.Contains("5320"))
              cell = Simcom5320UpdateCellInfo();
            else
              cell = SimcomUpdateCellInfo(oldcellid);
            break;
          }
        case Vendors.TELIT:
          {
            cell = TelitUpdateCellInfo();
            break;
          }
        case Vendors.UNKNOWN:
          {
            cell = UnknowUpdateCellInfo();
            break;
          }
      }
      if (cell != null && cell.Length > 0)
      {
        oldcellid = cell[0].Cell;
        return cell;
      }
      else
        return null;
    }
    /// <summary>
    /// Closing while a reader is polling makes each further write fail; AtCommand turns that into
    /// -1, so the reader's loop keeps getting failures until its own deadline passes.
    /// </summary>
    public void Break()
    {
      serial.Close();
    }
    /// <summary>
    /// Polls AT#MONI until MaxTimeout has passed. Nothing leaves the loop on success, so it runs
    /// for the whole budget and later replies overwrite earlier values in the same slot. AT+CIMI
    /// then refreshes info.IMSI, and slots never reported keep the values of a fresh CellInfo.
    /// </summary>
    public CellInfo[] TelitUpdateCellInfo()
    {
      string[] buffer = null;
      int ret = -1;
      CellInfo[] arr = new CellInfo[7];
      for (int i = 0; i < 7; i++)
      {
        arr[i] = new CellInfo();
      }
      DateTime timeout = DateTime.Now.AddMilliseconds(MaxTimeout);
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT#MONI", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 300);
        if (ret == 0)
        {
          for (int i = 0; i < buffer.Length; i++)
          {
            // A line needs at least nine space-separated tokens: tag, cell marker, BSIC, LAC, cell
            // ID, channel, level, C1 and C2.
            string[] res = buffer[i].Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (res.Length >= 9)
            {
              if (res[0].StartsWith("#MONI"))
              {
                int idx = -1;
                // S marks the serving cell in slot 0, and N followed by one digit marks a
                // neighbour in that slot. N7 parses but is dropped by the range check; any other
                // marker leaves idx at -1, so the line is not used.
                if (res[1] == "S")
                {
                  idx = 0;
                }
                else if (res[1].StartsWith("N") && res[1].Length == 2)
                {
                  string nidx = res[1].Substring(1);
                  if (!int.TryParse(nidx, out idx))
                    continue;
                }
                if (idx >= 0 && idx <= 6)
                {
                  arr[idx].BSIC = res[2];
                  arr[idx].LAC = res[3];
                  arr[idx].Cell = res[4];
                  arr[idx].Channel = res[5];
                  // Takes the leading negative number of the level token, so "-85dbm" gives -85; a
                  // token without such a number records -113.
                  Match match = Regex.Match(res[6], @"^-\d{2,3}");
                  if (!match.Success)
                    arr[idx].RSSI = -113;
                  else
                    arr[idx].RSSI = int.Parse(match.Value);
                  arr[idx].C1 = res[7];
                  arr[idx].C2 = res[8];
                }
              }
            }
          }
        }
      }
      ret = AtCommand("AT+CIMI", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
          info.IMSI = buffer[0];
      return arr;
    }
    /// <summary>
    /// Polls AT#CCID for up to 2 s until a line ends in "#CCID: " followed by exactly 18 digits,
    /// then returns true with that value. A digit string of another length keeps the polling going;
    /// if time runs out it stays in value, but the method returns false.
    /// </summary>
    public bool getCCID(out string value)
    {
      int ret = -1;
      string[] buffer = null;
      value = "";
      DateTime timeout = DateTime.Now.AddMilliseconds(2000);
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT#CCID", true, "OK", out buffer, 200);
        if (ret == 0 && buffer.Length >= 1)
        {
          for (int i = 0; i < buffer.Length; i++)
          {
            if (Regex.Match(buffer[i], @"#CCID: (\d+)$", RegexOptions.IgnoreCase) is Match match && match.Success)
            {
              value = match.Groups[1].Value;
              if (value.Length == 18) return true;
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Sends AT#GPIO=pin,value,1 and reports only whether the modem answered OK within the 100-byte
    /// budget; no reply line is inspected.
    /// </summary>
    public bool setOutput(int pin, int value)
    {
      int ret = -1;
      string[] buffer = null;
      ret = AtCommand("AT#GPIO=" + pin + "," + value + ",1", true, "OK", out buffer, 100);
      if (ret == 0) return true;
      return false;
    }
    /// <summary>
    /// Same exchange as setOutput, with the fixed arguments 0,0 after the pin.
    /// </summary>
    public bool configureInput(int pin)
    {
      int ret = -1;
      string[] buffer = null;
      ret = AtCommand("AT#GPIO=" + pin + ",0,0", true, "OK", out buffer, 100);
      if (ret == 0) return true;
      return false;
    }
    /// <summary>
    /// Sends AT#GPIO=pin,2 and takes the number after the comma of the first "#GPIO: " line, so
    /// "#GPIO: 0,1" gives value 1. It returns false with value 0 when the reply does not end in OK
    /// or contains no such line.
    /// </summary>
    public bool getInput(int pin, out int value)
    {
      int ret = -1;
      string[] buffer = null;
      value = 0;
      ret = AtCommand("AT#GPIO=" + pin + ",2", true, "OK", out buffer, 100);
      if (ret == 0 && buffer.Length >= 1)
      {
        for (int i = 0; i < buffer.Length; i++)
        {
          if (Regex.Match(buffer[i], @"#GPIO: \d+,(\d+)", RegexOptions.IgnoreCase) is Match match && match.Success)
            return int.TryParse(match.Groups[1].Value, out value);
        }
      }
      return false;
    }
    /// <summary>
    /// The SIM methods toggle this GPIO pin. checkTwoSIM overwrites it with 5 and then possibly 1,
    /// and UpdateModemInfo may set it from the settings, so checkSIM1 and switchSIM1 act on
    /// whichever number was stored last.
    /// </summary>
    [XmlIgnore]
    public int simSwitchPin { get; set; }
    /// <summary>
    /// Finds which pin and level select a card: each step is an AT#SIMDET=0 detach, a pin change
    /// and an AT#SIMDET=1 reattach with 2 s and 5 s pauses, followed by a CCID comparison, so one
    /// call can block for well over 20 s. state is true when the deciding pin read 0, and oneSIM
    /// becomes false only when two different CCIDs are seen. false is returned when any AT or GPIO
    /// step fails, and also in two outcomes of the pin-1 probes below.
    /// </summary>
    public bool checkTwoSIM(out bool state, out bool oneSIM)
    {
      string[] buffer = null;
      state = true;//состояние первой SIM - разрешена/запрещена
      oneSIM = true;
      simSwitchPin = 5;
      // The first detach and reattach pair, with its pauses, is the same cycle used after every
      // pin change below; here it runs before the first CCID read.
      if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
      Thread.Sleep(2000);
      if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
      Thread.Sleep(5000);
      string ccid;
      // When no card answers at the starting level, the pin-5 level is inverted. If a card then
      // answers, state reports whether the new level is 0, and the pin stays at that level; if
      // there is still no card, control falls through to the pin-1 check at the end.
      if (!getCCID(out ccid))
      {
        //если она выключена .. упс
        int val;
        if (!getInput(simSwitchPin, out val)) return false;
        val = (val == 1) ? 0 : 1;
        if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(2000);
        if (!setOutput(simSwitchPin, val)) return false;
        Thread.Sleep(2000);
        if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(5000);
        string ccid2;
        if (getCCID(out ccid2))
        {
          // val is the new, inverted level here, unlike the branches below, where state describes
          // the starting level.
          state = val == 0;
          return true;//состояние первой SIM - запрещена
        }
      }
      else//первая SIM включена - значит вторая точно тоже .... А вот одна или две - неизвестно
      {
        int val;
        //меняем состояние первой SIM на противоположное и смотрим есть ли SIM во втором слоте
        if (!getInput(simSwitchPin, out val)) return false;
        // val is now the inverted pin-5 level, and the card read at this level decides between one
        // card and two.
        val = (val == 1) ? 0 : 1;
        if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(2000);
        if (!setOutput(simSwitchPin, val)) return false;
        Thread.Sleep(2000);
        if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(5000);
        string ccid2;
        if (!getCCID(out ccid2))//не определился второй СIM(или SIM во втором слоте не определилась)- значит симка одна
        {
          //переключаемся на первую SIM
          if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
          Thread.Sleep(2000);
          // Inverting again restores the starting level, so the modem ends on the first card and
          // state is computed from that level; no 5 s pause follows this last reattach.
          val = (val == 1) ? 0 : 1;
          if (!setOutput(simSwitchPin, val)) return false;
          Thread.Sleep(2000);
          if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
          state = val == 0;
          return true;//двух SIM нету, сообщаем, что состояние первой SIM - запрещено
        }
        else//два SIM определлись
        {
          if (!ccid2.Equals(ccid))//симки разные SIM1 в первом слоте-закрыта, SIM2 во втором слоте-открыта
          {
            oneSIM = false;
            // val goes back to the starting level, so state describes that level and the cycle
            // below returns the modem to the first card.
            val = (val == 1) ? 0 : 1;
            state = val == 0;
            if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
            Thread.Sleep(2000);
            if (!setOutput(simSwitchPin, val)) return false;
            Thread.Sleep(2000);
            if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
            Thread.Sleep(5000);
            return true;
          }
          else//симки одинаковые, кроме первой (SIM1) есть еще одна  SIM1, кот.описывается оставшимся пином
          {
            // Both settings of pin 5 gave the same CCID, so pin 1 is tried as the switch. Its
            // level is flipped, with a full detach and reattach.
            simSwitchPin = 1;
            if (!getInput(simSwitchPin, out val)) return false;
            // state comes from pin 1's starting level, read before the toggle; pin 5 stays at the
            // inverted level set above.
            state = val == 0;
            val = (val == 1) ? 0 : 1;
            if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
            Thread.Sleep(2000);
            if (!setOutput(simSwitchPin, val)) return false;
            Thread.Sleep(2000);
            if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
            Thread.Sleep(5000);
            string ccid3;
            if (!getCCID(out ccid3))//вторая SIM не определилась, упс
            {
              // Pin 1 and pin 5 are both left at their changed levels, and true is returned once
              // the modal message box is dismissed; until then it blocks this thread.
              MessageBox.Show("Симки не вставлены", "Симки не вставлены", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
              return true;
            }
            else
            {
              // A third card ID that differs from the first means two cards behind pin 1, and pin
              // 1 is then switched back to its starting level before returning. The same ID again
              // makes the method return false.
              if (!ccid3.Equals(ccid))
              {
                oneSIM = false;
                val = (val == 1) ? 0 : 1;
                state = val == 0;
                if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
                Thread.Sleep(2000);
                if (!setOutput(simSwitchPin, val)) return false;
                Thread.Sleep(2000);
                if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
                Thread.Sleep(5000);
                return true;
              }
              else
                return false;
            }
          }
        }
      }
      // Reached only when no card answered at either pin-5 level. Pin 1 is read twice, once for
      // state and once as the level to invert. If a card answers after the change, the method
      // returns false and leaves pin 1 at the new level; otherwise it shows a message and returns
      // true.
      simSwitchPin = 1;//первый
      if (!getInput(simSwitchPin, out int first)) return false;
      state = first == 0;
      //меняем местами и ждем получения CCID
      if (!getInput(simSwitchPin, out int second)) return false;
      second = (second == 1) ? 0 : 1;
      if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
      Thread.Sleep(2000);
      if (!setOutput(simSwitchPin, second)) return false;
      Thread.Sleep(2000);
      if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
      Thread.Sleep(5000);
      string ccid4;
      if (!getCCID(out ccid4))
      {
        MessageBox.Show("Симки не вставлены", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return true;//SIM вне слота
      }
      else return false;// одна SIM в нормальном режиме
    }

    /// <summary>
    /// Sets the pin in simSwitchPin to 0 when sim1 is true and to 1 when it is false, inside the
    /// detach and reattach cycle. If no card was readable beforehand, it returns true without
    /// checking the result. Otherwise a different CCID afterwards means true and the same CCID
    /// means false; no card at all makes it restore the opposite level and return false.
    /// </summary>
    public bool switchSIM1(bool sim1)
    {
      string[] buffer = null;
      string ccid;
      if (!getCCID(out ccid))
      {
        if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(2000);
        int val = sim1 ? 0 : 1;
        if (!setOutput(simSwitchPin, val)) return false;
        Thread.Sleep(2000);
        if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(5000);
        return true;
      }
      else
      {
        if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(2000);
        int val = sim1 ? 0 : 1;
        if (!setOutput(simSwitchPin, val)) return false;
        Thread.Sleep(2000);
        if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
        Thread.Sleep(5000);
        string ccid2;
        if (!getCCID(out ccid2))//SIM не виден вообще
        {
          if (AtCommand("AT#SIMDET=0", true, "OK", out buffer, 100) == -1) return false;
          Thread.Sleep(2000);
          val = (val == 1) ? 0 : 1;
          if (!setOutput(simSwitchPin, val)) return false;
          Thread.Sleep(2000);
          if (AtCommand("AT#SIMDET=1", true, "OK", out buffer, 100) == -1) return false;
          Thread.Sleep(5000);
          return false;
        }
        if (!ccid.Equals(ccid2))
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }
    /// <summary>
    /// Only reads the pin named by simSwitchPin, with no SIM cycle, and level 0 gives state true.
    /// If no method has stored a pin number yet, the property still has its default of 0, so pin 0
    /// is read.
    /// </summary>
    public bool checkSIM1(out bool state)
    {
      state = true;
      if (!getInput(simSwitchPin, out int first)) return false;
      state = first == 0;
      return true;
    }

    /// <summary>
    /// Queries identity and network details in a fixed order, and must run before UpdateCellInfo
    /// because it sets the vendor and info.Model that select the cell reader. A failed query leaves
    /// its info field as it was, except IMSI and Operator, which are reset first. The SIM checks
    /// run between the manufacturer and model queries and can take many seconds.
    /// </summary>
    public void UpdateModemInfo()
    {
      string[] buffer = null;
      int ret = -1;
      ret = AtCommand("AT+GMI", true, "OK", out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
        {
          info.Vendor = buffer[0];
          string u = buffer[0].ToUpper();
          // Prefix tests on the upper-cased first +GMI line: SIEMENS also maps to CINTERION, and
          // an unrecognised maker sets UNKNOWN. If the query fails, vendor keeps its previous
          // value.
          if (u.StartsWith("CINTERION") || u.StartsWith("SIEMENS"))
            vendor = Vendors.CINTERION;
          else if (u.StartsWith("SIMCOM"))
            vendor = Vendors.SIMCOM;
          else if (u.StartsWith("TELIT"))
            vendor = Vendors.TELIT;
          else
            vendor = Vendors.UNKNOWN;
        }
      // With two-SIM display on, a stored pin of 0 runs the full probe, while 5 or 1 is taken as
      // the pin and only its level is read. Any other value leaves isTwoSIMcontrol and isTwoSIM
      // true without touching the modem or isSIM1on.
      if (Program.settings.twoSIMshow)
      {
        info.isTwoSIMcontrol = true;
        info.isTwoSIM = true;
        if (Program.settings.selectSIMPinStore == 0)
        {
          info.isTwoSIMcontrol = checkTwoSIM(out bool state, out bool oneSIM);
          info.isSIM1on = state;
          info.isTwoSIM = !oneSIM;
        }
        else
          if (Program.settings.selectSIMPinStore == 5 || Program.settings.selectSIMPinStore == 1)
        {
          simSwitchPin = Program.settings.selectSIMPinStore;
          info.isTwoSIMcontrol = checkSIM1(out bool state);
          info.isSIM1on = state;
        }
      }
      else
      {
        info.isTwoSIM = false;
        info.isTwoSIMcontrol = false;
      }
      ret = AtCommand("AT+GMM", true, "OK", out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
          info.Model = buffer[0];
      ret = AtCommand("AT+GMR", true, "OK", out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
        {
          string s = buffer[0];
          // Removes a leading "Revision" (8 characters) and any following spaces or colons, so
          // "Revision: 12.01" becomes "12.01". A "+GMR: " line instead yields the text after that
          // prefix, up to the first character that is not a word character, space or dot.
          if (s.ToUpper().StartsWith("REVISION"))
          {
            s = s.Remove(0, 8);
            s = s.TrimStart(' ', ':');
          }
          Match match = Regex.Match(s, @"\+GMR: ([\w .]+)", RegexOptions.IgnoreCase);
          if (match.Success)
            info.Software = match.Groups[1].Value;
          else
            info.Software = s;
        }
      // Telit modules are asked with AT+CGSN and others with AT+GSN; in both cases the first reply
      // line is stored as the IMEI.
      if (vendor == Vendors.TELIT)
        ret = AtCommand("AT+CGSN", true, "OK", out buffer, 100);
      else
        ret = AtCommand("AT+GSN", true, "OK", out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
          info.IMEI = buffer[0];
      info.IMSI = string.Empty;
      ret = AtCommand("AT+CIMI", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 100);
      if (ret == 0)
        if (buffer.Length >= 1)
          info.IMSI = buffer[0];
      // Takes the first quoted run of word characters and spaces, so +COPS: 0,0,"ABC 1",2 gives
      // ABC 1. A quoted name containing a hyphen does not match, and the placeholder set just
      // below then stays.
      ret = AtCommand("AT+COPS?", true, new string[] { "OK", "ERROR" }, out buffer, 200);
      info.Operator = "н/д";
      if (ret == 0)
        if (buffer.Length >= 1)
        {
          for (int i = 0; i < buffer.Length; i++)
            if (Regex.Match(buffer[i], @"""([\w ]+)""", RegexOptions.IgnoreCase) is Match match && match.Success)
            {
              info.Operator = match.Groups[1].Value;
              break;
            }
        }
      // Sends the vendor's setup command for later cell polls, AT#MONI=7 for Telit and AT+CENG=1,1
      // for SIMCOM; the result is stored in ret but not checked.
      if (vendor == Vendors.TELIT)
      {
        ret = AtCommand("AT#MONI=7", true, "OK", out buffer, 100);
      }
      else
        if (vendor == Vendors.SIMCOM)
      {
        ret = AtCommand("AT+CENG=1,1", true, "OK", out buffer, 100);
      }
    }
    /// <summary>
    /// Serving cell ID from the last non-empty UpdateCellInfo result, which the AT+CENG reader
    /// compares against. It starts empty, and split fields are never empty, so the first AT+CENG
    /// reading always differs and is retried once.
    /// </summary>
    string oldcellid = string.Empty;
    /// <summary>
    /// Fallback reader that fills only slot 0's RSSI from AT+CSQ. The break only ends the line
    /// scan, so polling continues for the whole MaxTimeout and the last good reading wins.
    /// </summary>
    public CellInfo[] UnknowUpdateCellInfo()
    {
      string[] buffer = null;
      int ret = -1;
      CellInfo[] arr = new CellInfo[7];
      for (int i = 0; i < 7; i++)
      {
        arr[i] = new CellInfo();
      }
      DateTime timeout = DateTime.Now.AddMilliseconds(MaxTimeout);
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT+CSQ", true, new string[] { "OK", "ERROR" }, out buffer, 100);
        if (ret == 0)
        {
          for (int i = 0; i < buffer.Length; i++)
          {
            try
            {
              // The first number is the CSQ level: 99 stores -113, and other values store 2*level
              // - 113, so 15 gives -83 and 31 gives -51.
              Match match = Regex.Match(buffer[i], @"\+CSQ: (\d+),(\d+)", RegexOptions.IgnoreCase);
              if (match.Success && int.TryParse(match.Groups[1].Value, out int rssi))
              {
                if (rssi == 99)
                  arr[0].RSSI = -113;
                else
                  arr[0].RSSI = rssi * 2 - 113;
                break;
              }
            }
            catch (ArgumentException)
            {
              continue;
            }
          }
        }
      }
      return arr;
    }
    /// <summary>
    /// Reads cells from AT+CCINFO, one tagged line per cell, and polls for the whole MaxTimeout
    /// because nothing leaves the outer loop. Only "OK" ends a reply, so an error reply is waited
    /// out to the per-command deadline and counts as a failure. If no reply so far has carried a
    /// cell tag, slot 0's RSSI is taken from AT+CSQ instead.
    /// </summary>
    public CellInfo[] Simcom5320UpdateCellInfo()
    {
      string[] buffer = null;
      int ret = -1;
      CellInfo[] arr = new CellInfo[7];
      for (int i = 0; i < 7; i++)
      {
        arr[i] = new CellInfo();
      }
      DateTime timeout = DateTime.Now.AddMilliseconds(MaxTimeout);
      // Set by the first tagged line of any reply in this call and never cleared, so the CSQ
      // fallback stops once cell data has been seen.
      bool success = false;
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT+CCINFO", true, new string[] { "OK" }, out buffer, 300);
        if (ret == 0)
        {
          for (int i = 0; i < buffer.Length; i++)
          {
            int idx = -1;
            bool umtsCell = false;
            try
            {
              RegexOptions opt = RegexOptions.IgnoreCase;
              string str = buffer[i];
              Match match1 = Regex.Match(str, @"\+CCINFO:\[SCELL\]", opt);
              if (match1.Success)
              {
                idx = 0;
                success = true;
              }
              else
              {
                Match match2 = Regex.Match(str, @"\+CCINFO:\[NCell(\d+)\]", opt);
                if (match2.Success && int.TryParse(match2.Groups[1].Value, out int jdx))
                {
                  idx = jdx;
                  success = true;
                }
              }
              // Untagged lines and neighbour numbers above 6 are skipped.
              if (idx < 0 || idx > 6)
                continue;
              // Each field is matched by its name between commas, so field order does not matter,
              // and a missing field keeps whatever the slot held before.
              Match match3 = Regex.Match(str, @",BSIC:(\d+),", opt);
              if (match3.Success)
                arr[idx].BSIC = match3.Groups[1].Value;
              Match match4 = Regex.Match(str, @",LAC:(\d+),", opt);
              if (match4.Success)
                arr[idx].LAC = match4.Groups[1].Value;
              Match match5 = Regex.Match(str, @",ID:(\d+),", opt);
              if (match5.Success) arr[idx].Cell = match5.Groups[1].Value;
              Match match6 = Regex.Match(str, @",ARFCN:(\d+),", opt);
              if (match6.Success)
                arr[idx].Channel = match6.Groups[1].Value;
              else
              {
                // A UARFCN instead of ARFCN marks a 3G cell; umtsCell then stops C1/C2 parsing for
                // that line.
                Match match7 = Regex.Match(str, @",UARFCN:(\d+),", opt);
                if (match7.Success)
                {
                  arr[idx].Channel = match7.Groups[1].Value;
                  umtsCell = true;
                }
              }
              // RXLev is read as a negative dBm value, ignoring case, so ",RXLev:-75dbm" gives
              // -75; a missing or unreadable value records -113.
              Match match8 = Regex.Match(str, @",RXLev:(-\d+)dbm", opt);
              if (match8.Success)
              {
                if (int.TryParse(match8.Groups[1].Value, out int a))
                  arr[idx].RSSI = a;
                else
                  arr[idx].RSSI = -113;
              }
              else
                arr[idx].RSSI = -113;
              if (!umtsCell)
              {
                Match match9 = Regex.Match(str, @",C1:(-*\d+),", opt);
                if (match9.Success)
                  arr[idx].C1 = match9.Groups[1].Value;
                // The empty end-of-line alternative always matches, so when C2 is absent, or is
                // the last field with no trailing comma, an empty string is stored as C2.
                Match match10 = Regex.Match(str, @",C2:(-*\d+),|$", opt);
                if (match10.Success)
                  arr[idx].C2 = match10.Groups[1].Value;
              }
            }
            catch (ArgumentException)
            {
              continue;
            }
          }
          if (!success)
          {
            ret = AtCommand("AT+CSQ", true, new string[] { "OK", "ERROR" }, out buffer, 100);
            if (ret == 0)
            {
              for (int i = 0; i < buffer.Length; i++)
              {
                try
                {
                  Match match = Regex.Match(buffer[i], @"\+CSQ: (\d+),(\d+)", RegexOptions.IgnoreCase);
                  if (match.Success && int.TryParse(match.Groups[1].Value, out int rssi))
                  {
                    if (rssi == 99)
                      arr[0].RSSI = -113;
                    else
                      arr[0].RSSI = rssi * 2 - 113;
                    break;
                  }
                }
                catch (ArgumentException)
                {
                  continue;
                }
              }
            }
          }
        }
      }
      return arr;
    }
    /// <summary>
    /// Parses AT+CENG? replies and retries until one passes every check or MaxTimeout runs out,
    /// then fills a missing serving LAC or cell ID from AT+CREG?. A reply is rejected when cell
    /// indices are out of order, a field has the wrong length or lacks a digit, or the serving cell
    /// ID differs from oldcellid. Here oldcellid is the parameter, which hides the field, so
    /// changing it only affects later polls within this call.
    /// </summary>
    public CellInfo[] SimcomUpdateCellInfo(string oldcellid)
    {
      string[] buffer = null;
      int ret = -1;
      CellInfo[] arr = new CellInfo[7];
      for (int i = 0; i < 7; i++)
      {
        arr[i] = new CellInfo();
      }
      DateTime timeout = DateTime.Now.AddMilliseconds(MaxTimeout);

      bool error = false;
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT+CENG?", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 300);
        if (ret == 0)
        {
          error = false;
          int idx = -1;
          int nidx = 0;
          for (int i = 0; i < buffer.Length; i++)
          {
            string result = buffer[i];
            // Only lines containing a quote are used. The text after "+CENG:" is split on commas,
            // spaces and quotes with empty pieces dropped, so field 0 is the cell index.
            if (result.Contains("\""))
            {
              int pos = result.IndexOf("+CENG:");
              if (pos != -1)
              {
                pos += 6;
                result = result.Substring(pos).Trim();
                string[] valsArray;
                valsArray = result.Split(new char[] { ',', ' ', '"' }, StringSplitOptions.RemoveEmptyEntries);
                if (valsArray.Length >= 3)
                {
                  // A non-numeric index parses as 0, TryParse's failure value. Indices must arrive
                  // as 0, 1, 2 and so on in order; a gap or repeat marks the reply bad, and the
                  // poll is repeated.
                  int.TryParse(valsArray[0], out idx);
                  if (idx >= 0 && idx <= 6)
                  {
                    if (idx != nidx)
                    {
                      error = true;
                      break;
                    }
                    else
                      nidx++;
                    if (valsArray.Length >= 2)
                    {
                      // The channel must be 4 characters and the level 2; each IsMatch with a
                      // single character class requires only one digit somewhere in the field.
                      if (valsArray[1].Length != 4)
                      {
                        error = true;
                        break;
                      }
                      if (!Regex.IsMatch(valsArray[1], @"[0-9]"))
                      {
                        error = true;
                        break;
                      }
                      arr[idx].Channel = valsArray[1];
                    }
                    if (valsArray.Length >= 3)
                    {
                      if (valsArray[2].Length != 2)
                      {
                        error = true;
                        break;
                      }
                      if (!Regex.IsMatch(valsArray[2], @"[0-9]"))
                      {
                        error = true;
                        break;
                      }
                      // The parsed level is assigned inside the test and then mapped to dBm unless
                      // it parsed as -1. A level from 0 to 66 becomes level - 113, so 25 gives
                      // -88; other values become -113, and an unparsable field gives -113
                      // directly.
                      if (-1 != (arr[idx].RSSI = Parse(valsArray[2], -113)))
                        if (arr[idx].RSSI < 0 || arr[idx].RSSI > 66)
                          arr[idx].RSSI = -113;
                        else
                          arr[idx].RSSI += -113;
                    }
                    // The serving cell line carries more fields: 6 BSIC, 7 cell ID, 8 RxLev, 9 PWR
                    // and 10 LAC. It needs at least 8 fields, and the cell ID comparison comes
                    // before any of these fields is validated.
                    if (idx == 0)
                    {
                      if (valsArray.Length < 8)
                      {
                        error = true;
                        break;
                      }
                      // A serving cell that differs from last time rejects the whole reply. The
                      // new ID is kept in the parameter, so the next poll in this call accepts
                      // that cell.
                      if (valsArray[7].ToUpper() != oldcellid)
                      {
                        Debug.WriteLine("New CellId");
                        if (valsArray.Length >= 8)
                          oldcellid = valsArray[7].ToUpper();
                        error = true;
                        break;
                      }
                      if (valsArray.Length >= 7)
                      {
                        if (valsArray[6].Length != 2)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[6] != "н/д" && !Regex.IsMatch(valsArray[6], @"[0-9]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].BSIC = valsArray[6].ToUpper();
                      }
                      if (valsArray.Length >= 8)
                      {
                        if (valsArray[7].Length != 4)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[7] != "н/д" && !Regex.IsMatch(valsArray[7], @"[0-9A-Fa-f]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].Cell = valsArray[7].ToUpper();
                      }
                      if (valsArray.Length >= 9)
                      {
                        if (valsArray[8].Length != 2)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[8] != "н/д" && !Regex.IsMatch(valsArray[8], @"[0-9]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].RxLev = valsArray[8];
                      }
                      if (valsArray.Length >= 10)
                      {
                        if (valsArray[9].Length != 2)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[9] != "н/д" && !Regex.IsMatch(valsArray[9], @"[0-9]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].PWR = valsArray[9].ToUpper();
                      }
                      if (valsArray.Length >= 11)
                      {
                        if (valsArray[10].Length != 4)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[10] != "н/д" && !Regex.IsMatch(valsArray[10], @"[0-9A-Fa-f]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].LAC = valsArray[10].ToUpper();
                      }
                    }
                    else
                    {
                      // Neighbour lines supply BSIC in field 3 and the cell ID in field 4; their
                      // other fields are not read.
                      if (valsArray.Length >= 4)
                      {
                        if (valsArray[3].Length != 2)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[3] != "н/д" && !Regex.IsMatch(valsArray[3], @"[0-9]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].BSIC = valsArray[3].ToUpper();
                      }
                      if (valsArray.Length >= 5)
                      {
                        if (valsArray[4].Length != 4)
                        {
                          error = true;
                          break;
                        }
                        if (valsArray[4] != "н/д" && !Regex.IsMatch(valsArray[4], @"[0-9A-Fa-f]"))
                        {
                          error = true;
                          break;
                        }
                        arr[idx].Cell = valsArray[4].ToUpper();
                      }
                    }
                  }
                }
              }
            }
          }
          // Only a reply without a rejected line ends polling. An empty or quote-free reply also
          // counts as good, because nothing in it sets error.
          if (!error) break;
        }
      }
      // When the deadline has passed, the overshoot in milliseconds, zero or negative, is written
      // to the console.
      if ((int)(timeout - DateTime.Now).TotalMilliseconds <= 0)
        Console.WriteLine(((int)(timeout - DateTime.Now).TotalMilliseconds).ToString());
      error = false;
      // If the serving LAC or cell ID still starts with the marker string, AT+CREG=2 adds location
      // fields to +CREG answers and AT+CREG=0 removes them again at the end. The poll shares the
      // deadline used above, so it may not run at all, though both setting commands are still
      // sent.
      if (arr[0].LAC.StartsWith("н/д") || arr[0].Cell.StartsWith("н/д"))
      {
        ret = AtCommand("AT+CREG=2", true, new string[] { "OK" }, out buffer, 100);
        while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
        {
          ret = AtCommand("AT+CREG?", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 100);
          if (ret == 0)
          {
            // Splitting on commas and quotes turns +CREG: 2,1,"1A2B","3C4D" into "+CREG: 2", "1",
            // "1A2B" and "3C4D", so the LAC is the third piece and the cell ID the fourth.
            string strval = buffer[0];
            string[] vals = strval.Split(new char[] { ',', '"' }, StringSplitOptions.RemoveEmptyEntries);
            if (arr[0].LAC.StartsWith("н/д") && vals.Length >= 3)
            {
              if (vals[2].Length != 4 || !Regex.IsMatch(vals[2], @"[0-9A-Fa-f]"))
                continue;
              arr[0].LAC = vals[2].ToUpper();
            }
            // The loop stops once a cell ID is present or the reply has no fourth piece; a LAC
            // that fails its check restarts the poll instead.
            if (!arr[0].Cell.StartsWith("н/д") || vals.Length < 4)
              break;
            if (vals[3].Length == 4 && Regex.IsMatch(vals[3], @"[0-9A-Fa-f]"))
            {
              arr[0].Cell = vals[3].ToUpper();
              break;
            }
          }
        }
        ret = AtCommand("AT+CREG=0", true, new string[] { "OK" }, out buffer, 100);
      }
      return arr;
    }
    /// <summary>
    /// Reads all seven cells from one AT^SMONC reply and retries until a reply validates or
    /// MaxTimeout passes. With what is left of the same deadline it then reads AT^MONI for the
    /// serving cell's power, RxLev and a dBm RSSI, which replaces the one from AT^SMONC. If the
    /// first loop uses up the time, the second does not run.
    /// </summary>
    public CellInfo[] CinterionUpdateCellInfo()
    {
      string[] buffer = null;
      int ret = -1;
      CellInfo[] arr = new CellInfo[7];
      for (int i = 0; i < 7; i++)
      {
        arr[i] = new CellInfo();
      }
      DateTime timeout = DateTime.Now.AddMilliseconds(MaxTimeout);
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT^SMONC", true, new string[] { "OK", "ERROR", "+CME ERROR" }, out buffer, 300);
        if (ret == 0)
        {
          string[] vals;
          // Only the first reply line is used; its prefix is removed and the rest must split into
          // exactly 63 values, nine for each of seven cells.
          vals = buffer[0].Replace("^SMONC: ", "").Split(',');
          if (vals.Length == 63)
          {
            bool valid = true;
            // Each nine-value group needs a 3-character field, a 2 to 3-character field, two
            // 4-character fields with a hex digit (LAC and cell ID), a 2-character BSIC, and
            // digits in channel, level, C1 and C2. The first two fields are checked but not
            // stored, and any failing group discards the whole reply.
            for (int step = 0; vals.Length >= (9 * (step + 1)); step++)
            {
              if (vals[9 * step + 0].Length != 3)
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 0], @"[0-9]"))
              { valid = false; break; }
              if (vals[9 * step + 1].Length < 2 || vals[9 * step + 1].Length > 3)
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 1], @"[0-9]"))
              { valid = false; break; }
              if (vals[9 * step + 2].Length != 4)
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 2], @"[0-9A-Fa-f]"))
              { valid = false; break; }
              if (vals[9 * step + 3].Length != 4)
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 3], @"[0-9A-Fa-f]"))
              { valid = false; break; }
              if (vals[9 * step + 4].Length != 2)
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 4], @"[0-9]"))
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 5], @"[0-9]"))
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 6], @"[0-9]"))
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 7], @"[-0-9]"))
              { valid = false; break; }
              if (!Regex.IsMatch(vals[9 * step + 8], @"[-0-9]"))
              { valid = false; break; }
            }
            if (valid)
            {
              for (int step = 0; vals.Length >= (9 * (step + 1)); step++)
              {
                arr[step].LAC = vals[9 * step + 2];
                arr[step].Cell = vals[9 * step + 3];
                arr[step].BSIC = vals[9 * step + 4];
                arr[step].Channel = vals[9 * step + 5];
                // A level from 0 to 63 becomes level - 110 dBm, so 30 gives -80; out-of-range or
                // unparsable values give -113.
                if (-1 != (arr[step].RSSI = Parse(vals[9 * step + 6], -113)))
                  if (arr[step].RSSI < 0 || arr[step].RSSI > 63)
                    arr[step].RSSI = -113;
                  else
                    arr[step].RSSI += -110;
                arr[step].C1 = vals[9 * step + 7];
                arr[step].C2 = vals[9 * step + 8];
                arr[step].Normalize();
              }
              break;
            }
          }
        }
      }
      while ((int)(timeout - DateTime.Now).TotalMilliseconds > 0)
      {
        ret = AtCommand("AT^MONI", true, "OK", out buffer, 300);
        if (ret == 0)
        {
          string[] vals;
          // The third reply line is split on spaces and needs at least 12 tokens: token 9 becomes
          // PWR, token 10 becomes RxLev, and the leading negative number of token 2 becomes RSSI.
          vals = buffer[2].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          if (vals.Length >= 12)
          {
            arr[0].PWR = vals[9];
            Match match = Regex.Match(vals[2], @"^-\d{2,3}");
            if (match.Success)
              arr[0].RSSI = int.Parse(match.Value);
            arr[0].RxLev = vals[10];
            break;
          }
        }
      }
      return arr;
    }
  };
}
