// Stand-in for the d-Drive Pro: CRLF lines. Channels 0 and 1 are equipped, channel 2 is not.
// Queries answer "<id>[,<channel>],<value>", setters store their value; "OK" follows each
// command on the media whose OK messages are on ("s_okmsg"), a rejected command answers
// "cerror,<bits>" where command errors are on ("s_cmderr") and keeps its bits for "cerror", and
// "status"/"pos" reports go out where status reports ("s_status") or position reports ("dprp") are on.
using System.Collections.Generic;
using System.Globalization;

namespace DeviceStandIns
{
    public sealed class DdriveProStandIn : StandInDevice
    {
        private const uint Ready = 0x20000000;
        private const int NotFound = 0x8, ChannelError = 0x400;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly HashSet<string> ChannelIds = new HashSet<string>((
            "ac_coor ac_dclma ac_dclmi ac_dolma ac_dolmi ac_meas ac_mode ac_serno ac_ucl ac_uol ac_des cl fenable ganoi " +
            "garec garun gasin gaswe gatri gcarb gcrec gcsin gcswe gctri gcvec gearb geswe gfkt gfrec gfsin gftri gmswe " +
            "gnswe goarb gonoi gorec gosin goswe gotri grrec grsin grtri gsarb gsrec gsswe gstri gtarb gtswe kd ki kp " +
            "lpf lpon mess mess% mod modon monsrc mov notchb notchf notchon pos reclen rohm set sinit sr trgedge trglen trgse " +
            "trgsi trgss umess upa").Split(' '));
        // Commands that act at once and keep no value.
        private static readonly HashSet<string> Actions = new HashSet<string>(
            "cinit reboot recstart recend sstd garbload gvecload gvecbuf garbidx".Split(' '));
        private static readonly string[] ControllerIds = { "status", "config", "error", "cerror", "serno", "version", "vdate" };

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private uint _status = Ready;

        public DdriveProStandIn()
        {
            foreach (string id in ChannelIds)
            {
                for (int channel = 0; channel < 2; channel++) _values[id + "," + channel] = "0";
            }
            for (int channel = 0; channel < 2; channel++)
            {
                _values["ac_des," + channel] = "PSH 15 SG";
                _values["ac_serno," + channel] = (7000 + channel).ToString(Invariant);
                _values["ac_ucl," + channel] = "um";
                _values["ac_uol," + channel] = "V";
                _values["ac_dclma," + channel] = "15";
                _values["ac_dolmi," + channel] = "-20";
                _values["ac_dolma," + channel] = "130";
                _values["rohm," + channel] = "49:30";
            }
            string[] globals = {
                "s_cmderr", "1,1,1", "s_error", "0,0,0", "s_okmsg", "0,0,0", "s_prompt", "0,0,0", "s_status", "0,0,0",
                "serno", "4711", "cerror", "0", "grun", "0,0,0", "recrdidx3", "0,0,0", "fready", "0",
                "ipaddr", "127.0.0.1", "submask", "255.0.0.0", "gwaddr", "0.0.0.0", "hostname", "ddrivepro",
                "macaddr", "00:00:00:00:00:00", "port", "5001", "dhcp", "0", "calfor", "0", "calreq", "0", "calsend", "0", "config", "0",
                "setg", "0", "apon", "0", "ssedh", "0", "mtime", "0", "dprp", "0,0", "recast", "0", "recstr", "1", "error", "0",
                "recsrc3", "0,0,0", "recwridx", "0", "date", "24.12.2026", "time", "12:00:00",
                "datetime", "24.12.2026,12:00:00", "rgver", "3,24.12.2026" };
            for (int i = 0; i < globals.Length; i += 2) _values[globals[i]] = globals[i + 1];
            StartReports();
        }

        protected override bool IsLineEnd(byte b) { return b == 10 || b == 13; }

        protected override string Reply(string line, int medium)
        {
            string[] parts = line.Split(',');
            string id = parts[0];
            string rest = line.Length > id.Length ? line.Substring(id.Length + 1) : "";
            if (id == "ID") return "dDrive pro\r\n" + Ok(medium);
            if (id == "onoff" && parts.Length == 2)
            {
                _status = parts[1] == "1" ? _status | Ready : _status & ~Ready;
                return Ok(medium);
            }
            if (id == "status" && parts.Length == 1) return "status," + _status.ToString(Invariant) + "\r\n" + Ok(medium);
            if (System.Array.IndexOf(ControllerIds, id) >= 0 && parts.Length == 2) return Controller(id, parts[1]) + Ok(medium);
            if (Actions.Contains(id)) return Ok(medium);
            if (id == "recrd" && _values.ContainsKey("pos," + parts[1])) return Recorded(parts, medium);
            if (id == "dprp" && parts.Length == 3)
            {
                int flags = int.Parse(_values["dprp"].Split(',')[1], Invariant), mask = parts[1] == "3" ? 7 : 1 << int.Parse(parts[1], Invariant);
                flags = parts[2] == "1" ? flags | mask : flags & ~mask;
                _values["dprp"] = (flags != 0 ? "1," : "0,") + flags;
                return Ok(medium);
            }
            if (ChannelIds.Contains(id) || id.EndsWith("3") && ChannelIds.Contains(id.Substring(0, id.Length - 1)))
            {
                if (id.EndsWith("3") && parts.Length == 1) return id + "," + Value(id, "0") + "," + Value(id, "1") + ",0\r\n" + Ok(medium);
                if (parts.Length < 2 || !_values.ContainsKey(id + "," + parts[1]))
                {
                    return CommandError(medium, ChannelError);
                }
                string key = id + "," + parts[1];
                if (parts.Length == 2) return id + "," + parts[1] + "," + Value(id, parts[1]) + "\r\n" + Ok(medium);
                _values[key] = line.Substring(key.Length + 1);
                // Setting "set" copies the value straight into "pos" and "mess" of that channel,
                // so a later read returns the set point exactly; a real controller returns what
                // its sensor measures.
                if (id == "set") _values["pos," + parts[1]] = _values["mess," + parts[1]] = _values[key];
                return Ok(medium);
            }
            if (!_values.ContainsKey(id)) return CommandError(medium, NotFound);
            if (parts.Length == 1) return id + "," + _values[id] + "\r\n" + Ok(medium);
            _values[id] = rest;
            return Ok(medium);
        }

        protected override string Reports(int medium)
        {
            string reports = "";
            if (Enabled("s_status", medium)) reports += "status," + _status.ToString(Invariant) + "\r\n";
            int automeasure = int.Parse(_values["dprp"].Split(',')[1], Invariant);
            for (int channel = 0; channel < 2; channel++)
            {
                if ((automeasure >> channel & 1) != 0) reports += "pos," + channel + "," + Value("pos", channel.ToString(Invariant)) + "\r\n";
            }
            return reports;
        }

        /// <summary>The data recorder holds the channel's position in each of its samples.</summary>
        private string Recorded(string[] parts, int medium)
        {
            int count = int.Parse(parts.Length > 2 ? parts[2] : _values["reclen," + parts[1]], Invariant);
            string samples = "";
            for (int i = 0; i < count; i++) samples += Value("pos", parts[1]) + "\r\n";
            return samples + Ok(medium);
        }

        private string Value(string id, string channel)
        {
            string name = id.TrimEnd('3');
            if (name != "umess" && name != "mess%") return _values[name + "," + channel];
            float measured = float.Parse(_values["mess," + channel], Invariant);
            if (name == "umess") return (measured * 10f).ToString(Invariant);
            float minimum = float.Parse(_values["ac_dclmi," + channel], Invariant), maximum = float.Parse(_values["ac_dclma," + channel], Invariant);
            return ((measured - minimum) / (maximum - minimum) * 100f).ToString(Invariant);
        }

        private string Controller(string id, string controller)
        {
            switch (id)
            {
                case "status": return "status," + controller + "," + (controller == "1" ? "24576" : "1") + "\r\n";
                case "version": return "version," + controller + ",1." + controller + ".7\r\n";
                case "vdate": return "vdate," + controller + ",12/24/2026,12:00:00\r\n";
                case "serno": return "serno," + controller + "," + (4711 + int.Parse(controller, Invariant)) + "\r\n";
                default: return id + "," + controller + "," + (controller == "1" ? _values[id] : "0") + "\r\n";
            }
        }

        private string Ok(int medium)
        {
            return Enabled("s_okmsg", medium) ? "OK\r\n" : "";
        }

        /// <summary>The main controller keeps the bits of the last rejected command for "cerror".</summary>
        private string CommandError(int medium, int bits)
        {
            _values["cerror"] = bits.ToString(Invariant);
            return Enabled("s_cmderr", medium) ? "cerror," + bits + "\r\n" : "";
        }

        private bool Enabled(string setting, int medium)
        {
            return _values[setting].Split(',')[medium] == "1";
        }
    }
}
