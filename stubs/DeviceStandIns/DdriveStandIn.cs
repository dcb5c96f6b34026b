// Stand-in for the d-Drive classic controller: slots 0 and 1 hold amplifiers with actuators,
// slot 2 an amplifier without actuator, slots 3 to 5 are empty; 6 and 7 are display and EDS.
// Every reply is framed XOFF <reply> XON; values some queries give come after the XON. With
// "dprson"/"dprpon" the device reports "stat,<slot>,<word>" and "mess,<slot>,<value>" lines.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DeviceStandIns
{
    public class DdriveStandIn : StandInDevice
    {
        protected const string XOff = "\u0013", XOn = "\u0011";
        protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly string[] Commands = {
            "set", "mess", "stat", "?ERR", "cl", "kp", "ki", "kd", "sr", "notchon", "notchf", "notchb", "lpon", "lpf",
            "gfkt", "gasin", "gosin", "gfsin", "gatri", "gotri", "gftri", "gstri", "garec", "gorec", "gfrec", "gsrec",
            "ganoi", "gonoi", "gaswe", "goswe", "gtswe", "modon", "monsrc", "ss", "sct", "trgss", "trgse", "trgsi",
            "trglen", "trgedge", "fenable", "fbreak", "sstd", "rohm", "ktemp", "rgver", "pres", "setf",
            "dprson", "dprsof", "dprpon", "dprpof" };
        // Queries that answer "XOFF XON" and then the value, as the driver reads them.
        private static readonly HashSet<string> ValueAfterXOn = new HashSet<string> { "rgver", "ktemp", "rohm", "ss", "sct" };
        private static readonly HashSet<string> NeedsActuator = new HashSet<string> { "rohm", "ss", "sct" };
        // Changes the device acknowledges with an empty reply whatever the slot.
        private static readonly HashSet<string> AcknowledgedOnAnySlot = new HashSet<string> { "set", "cl", "sstd", "fbreak" };

        private readonly Dictionary<string, string>[] _slots = new Dictionary<string, string>[6];
        private bool _statusReports, _measurementReports, _scientific, _serviceMode;

        public DdriveStandIn()
        {
            for (int slot = 0; slot < 3; slot++)
            {
                _slots[slot] = Defaults();
            }
            StartReports();
        }

        protected virtual string Identification { get { return "DSM V1.2>"; } }

        protected static Dictionary<string, string> Defaults()
        {
            var values = new Dictionary<string, string>();
            foreach (string name in Commands) values[name] = "0";
            values["kp"] = "0.5"; values["ki"] = "0.1"; values["sr"] = "100"; values["lpf"] = "1000"; values["notchf"] = "500";
            values["notchb"] = "50"; values["rohm"] = "2880"; values["ktemp"] = "31.5"; values["rgver"] = "104"; values["trglen"] = "1";
            return values;
        }

        protected override string Reply(string line, int medium)
        {
            string[] parts = line.Split(',');
            string id = parts[0];
            if (line.Length == 0) return Frame(Identification + "\r");
            switch (id)
            {
                case "s": return Frame(string.Join(" ", Commands) + "\r");
                case "dprson": case "dprsof": _statusReports = id == "dprson"; return Frame("");
                case "dprpon": case "dprpof": _measurementReports = id == "dprpon"; return Frame("");
                case "setf": _scientific = parts.Length > 1 && parts[1] == "1"; return Frame("");
                case "*SetA": _serviceMode = parts.Length == 1; return Frame("");
                case "pres": return Frame(Versions());
                case "rdmb": return Frame(MemoryBlock(parts));
            }
            byte slot;
            if (!IsKnown(id) || parts.Length > 3) return Frame("unknown command\r");
            if (parts.Length == 1)
            {
                if (id != "mess" && id != "stat" && id != "?ERR") return Frame("unit not available\r");
                var chunk = new StringBuilder();
                for (int i = 0; i < (id == "?ERR" ? 8 : 6); i++)
                {
                    chunk.Append(i < 6 && _slots[i] == null ? "unit " + i + " not present\r" : id + "," + i + "," + Value(id, i) + "\r");
                }
                return Frame(chunk.ToString());
            }
            if (!byte.TryParse(parts[1], NumberStyles.None, Invariant, out slot) || slot > 5) return Frame("unit not available\r");
            Dictionary<string, string> values = _slots[slot];
            if (NeedsActuator.Contains(id) && (values == null || slot == 2)) return Frame("actuator " + slot + " not present\r");
            if (values == null)
            {
                if (ValueAfterXOn.Contains(id)) return Frame("");
                if (AcknowledgedOnAnySlot.Contains(id) && (parts.Length == 3 || id == "sstd" || id == "fbreak")) return Frame("");
                return Frame(id == "mess" || id == "stat" || id == "?ERR" ? "unit " + slot + " not present\r" : "unit not available\r");
            }
            if (parts.Length == 3)
            {
                values[id] = parts[2];
                // For slots 0 and 1, the measured value is copied from the set point at once, so
                // "mess" always reads back the last "set"; a real controller reports its sensor
                // instead.
                if (id == "set" && slot < 2) values["mess"] = parts[2];
                return Frame("");
            }
            if (id == "fbreak" || id == "sstd")
            {
                if (id == "sstd") { values["kp"] = "0.5"; values["ki"] = "0.1"; values["kd"] = "0"; }
                return Frame("");
            }
            string reply = id + "," + slot + "," + Value(id, slot) + "\r";
            return ValueAfterXOn.Contains(id) ? Frame("") + reply : Frame(reply);
        }

        protected override string Reports(int medium)
        {
            var reports = new StringBuilder();
            for (int slot = 0; slot < 6; slot++)
            {
                if (_slots[slot] == null) continue;
                if (_statusReports) reports.Append("stat," + slot + "," + Value("stat", slot) + "\r\n");
                if (_measurementReports) reports.Append("mess," + slot + "," + Value("mess", slot) + "\r\n");
            }
            return reports.ToString();
        }

        protected virtual bool IsKnown(string id)
        {
            return System.Array.IndexOf(Commands, id) >= 0;
        }

        protected static string Frame(string reply)
        {
            return XOff + reply + XOn;
        }

        private string Value(string id, int slot)
        {
            if (slot >= 6) return "0";
            Dictionary<string, string> values = _slots[slot];
            if (id == "stat") return StatusWord(values, slot < 2).ToString(Invariant);
            if (id == "mess") return FormatMeasurement(values);
            return values[id];
        }

        protected string FormatMeasurement(Dictionary<string, string> values)
        {
            float measured = float.Parse(values["mess"], Invariant);
            return _scientific ? measured.ToString("0.000000E+000", Invariant) : measured.ToString("0.000", Invariant);
        }

        /// <summary>Builds the status word from the settings, bit by bit as the driver reads it.</summary>
        protected static int StatusWord(Dictionary<string, string> values, bool actuator)
        {
            int word = actuator ? 0x0001 | 0x0002 | 0x0040 : 0x0040;
            if (values["cl"] == "1") word |= 0x0080;
            int source = int.Parse(values["gfkt"], Invariant);
            if (values["ss"] == "1")
            {
                word |= 0x4000;
                source = int.Parse(values["sct"], Invariant) + 5;
            }
            word |= (source & 7) << 9;
            if (values["notchon"] == "1") word |= 0x1000;
            if (values["lpon"] == "1") word |= 0x2000;
            if (values.ContainsKey("fan") && values["fan"] == "1") word |= 0x8000;
            return word;
        }

        private string Versions()
        {
            var lines = new StringBuilder();
            for (int slot = 0; slot < 8; slot++)
            {
                bool equipped = slot >= 6 || _slots[slot] != null;
                lines.Append("pres," + slot + ",1," + (equipped ? 1 : 0) + ",0," + (equipped ? "2." + slot + ".17" : "0.0.0") + "\r");
            }
            return lines.ToString();
        }

        private string MemoryBlock(string[] parts)
        {
            byte slot, position;
            if (!_serviceMode || parts.Length != 3 || !byte.TryParse(parts[1], out slot) || !byte.TryParse(parts[2], out position)) return "unknown command\r";
            uint value = position == 0 ? 100000u + slot : position == 23 ? 3u + slot : 0u;
            return "rdmb," + slot + "," + value + "\r\n";
        }
    }
}
