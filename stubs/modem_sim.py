#!/usr/bin/env python3
# Stand-in for the GSM modem (a device, not rebuilt): a simulator on a pseudo-terminal.
# It links the pseudo-terminal's slave at the path given and answers the AT commands that
# Modem.cs sends, in the reply formats that its parsers read. Every reply is computed from the
# scenario file, read again at each command, so editing the file changes what the modem reports.
# Usage: modem_sim.py LINK SCENARIO.json
import json
import os
import pty
import re
import select
import signal
import sys
import tty

EMPTY_CELL = {"lac": 0, "cell": 0, "bsic": "00", "channel": 0, "level": -113, "c1": "-", "c2": "-"}


class Modem:
    # Состояние модема между командами
    def __init__(self, scenario_path):
        self.scenario_path = scenario_path
        self.echo = False
        self.creg = 0
        self.gpio = {}
        self.sim = self.selected_slot(self.load())

    def load(self):
        with open(self.scenario_path, encoding="utf-8") as f:
            return json.load(f)

    # Слот, выбранный выводом переключения: уровень 0 - SIM1, 1 - SIM2
    def selected_slot(self, s):
        level = self.gpio.get(s.get("switch_pin", 5), (0, 0))[1]
        return level if level < len(s.get("sims", [])) else None

    def current_sim(self, s):
        sims = s.get("sims", [])
        return sims[self.sim] if self.sim is not None and self.sim < len(sims) else None

    # Ответ на одну команду: строки ответа, последняя - OK или ERROR
    def answer(self, command):
        s = self.load()
        cells = (s.get("cells", []) + [EMPTY_CELL] * 7)[:7]
        serving = cells[0]
        cmd = command.upper()
        if cmd in ("AT", "ATE0", "ATE1"):
            if cmd != "AT":
                self.echo = cmd == "ATE1"
            return ["OK"]
        if cmd == "AT+GMI":
            return [s["vendor"], "OK"]
        if cmd == "AT+GMM":
            return [s["model"], "OK"]
        if cmd == "AT+GMR":
            return [s["revision"], "OK"]
        if cmd in ("AT+GSN", "AT+CGSN"):
            return [s["imei"], "OK"]
        if cmd == "AT+CIMI":
            sim = self.current_sim(s)
            return [sim["imsi"], "OK"] if sim else ["ERROR"]
        if cmd == "AT#CCID":
            sim = self.current_sim(s)
            return ["#CCID: " + sim["ccid"], "OK"] if sim else ["ERROR"]
        if cmd == "AT+COPS?":
            return ['+COPS: 0,0,"%s"' % s["operator"], "OK"]
        if cmd == "AT+CSQ":
            return ["+CSQ: %d,99" % min(31, max(0, (serving["level"] + 113) // 2)), "OK"]
        m = re.fullmatch(r"AT\+CREG=([02])", cmd)
        if m:
            self.creg = int(m.group(1))
            return ["OK"]
        if cmd == "AT+CREG?":
            if self.creg == 2:
                return ['+CREG: 2,1,"%04X","%04X"' % (serving["lac"], serving["cell"]), "OK"]
            return ["+CREG: %d,1" % self.creg, "OK"]
        if cmd in ("AT#MONI=7", "AT+CENG=1,1"):
            return ["OK"]
        if cmd == "AT#MONI":
            return ["#MONI: %s %s %04X %04X %d %ddbm %s %s"
                    % ("N%d" % i if i else "S", c["bsic"], c["lac"], c["cell"], c["channel"], c["level"], c["c1"], c["c2"])
                    for i, c in enumerate(cells)] + ["OK"]
        if cmd == "AT+CENG?":
            lines = ["+CENG: 1,1",
                     '+CENG: 0,"%04d,%02d,00,%s,%s,%s,%04x,00,05,%04x,0"'
                     % (serving["channel"], serving["level"] + 113, s["mcc"], s["mnc"], serving["bsic"], serving["cell"], serving["lac"])]
            lines += ['+CENG: %d,"%04d,%02d,%s,%04x,%s,%s,%04x"'
                      % (i, c["channel"], c["level"] + 113, c["bsic"], c["cell"], s["mcc"], s["mnc"], c["lac"])
                      for i, c in enumerate(cells) if i > 0]
            return lines + ["OK"]
        if cmd == "AT+CCINFO":
            if not s.get("cell_info", True):
                return ["OK"]
            return ["+CCINFO:[%s],ARFCN:%d,MCC:%s,MNC:%s,LAC:%d,ID:%d,BSIC:%s,RXLev:%ddbm,C1:%s,C2:%s,TA:0"
                    % ("NCell%d" % i if i else "SCELL", c["channel"], s["mcc"], s["mnc"], c["lac"], c["cell"], c["bsic"], c["level"], c["c1"], c["c2"])
                    for i, c in enumerate(cells) if c["channel"]] + ["OK"]
        if cmd == "AT^SMONC":
            return ["^SMONC: " + ",".join(
                "%s,%s,%04X,%04X,%s,%d,%d,%s,%s"
                % (s["mcc"] if c["channel"] else "000", s["mnc"] if c["channel"] else "000", c["lac"], c["cell"],
                   c["bsic"], c["channel"], c["level"] + 110 if c["channel"] else 0, c["c1"], c["c2"])
                for c in cells), "OK"]
        if cmd == "AT^MONI":
            return ["Serving Cell",
                    "chann rs dBm MCC MNC LAC cell NCC BCC PWR RXLev C1 C2",
                    "%d %d %d %s %s %04X %04X %s %s 33 -105 %s %s"
                    % (serving["channel"], serving["level"] + 113, serving["level"], s["mcc"], s["mnc"], serving["lac"],
                       serving["cell"], serving["bsic"][0], serving["bsic"][1], serving["c1"], serving["c2"]), "OK"]
        m = re.fullmatch(r"AT#GPIO=(\d+),(\d)(?:,(\d))?", cmd)
        if m:
            pin, value, direction = int(m.group(1)), int(m.group(2)), m.group(3)
            old = self.gpio.get(pin, (0, 0))
            if direction is None and value == 2:
                return ["#GPIO: %d,%d" % old, "OK"]
            if direction == "1":
                self.gpio[pin] = (1, value)
                return ["OK"]
            if direction == "0":
                self.gpio[pin] = (0, old[1])
                return ["OK"]
            return ["ERROR"]
        m = re.fullmatch(r"AT#SIMDET=([01])", cmd)
        if m:
            self.sim = self.selected_slot(s) if m.group(1) == "1" else None
            return ["OK"]
        return ["ERROR"]


def main():
    link, scenario_path = sys.argv[1], sys.argv[2]
    modem = Modem(scenario_path)
    master, slave = pty.openpty()
    # Своя копия подчинённого конца: порт не закрывается между подключениями программы
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)

    def stop(*_):
        if os.path.islink(link):
            os.remove(link)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    line = b""
    while True:
        select.select([master], [], [])
        for byte in os.read(master, 1024):
            if byte not in (13, 10):
                line += bytes([byte])
                continue
            if not line:
                continue
            command = line.decode("ascii", "replace").strip()
            line = b""
            reply = (command + "\r") if modem.echo else ""
            for text in modem.answer(command):
                reply += "\r\n" + text + "\r\n"
            os.write(master, reply.encode("ascii"))


if __name__ == "__main__":
    main()
