// Stand-in for the 30DV50 single-channel controller: commands carry no slot, replies are
// "XOFF <id>,<value> CR XON"; it adds the fan and the global scientific format.
using System.Collections.Generic;

namespace DeviceStandIns
{
    public sealed class Ddrive30Dv50StandIn : DdriveStandIn
    {
        private readonly Dictionary<string, string> _values = Defaults();

        public Ddrive30Dv50StandIn()
        {
            _values["fan"] = "0";
            _values["setg"] = "0";
        }

        protected override string Identification { get { return "AP V2.5>"; } }

        protected override string Reply(string line, int medium)
        {
            string[] parts = line.Split(',');
            string id = parts[0];
            if (line.Length == 0 || id == "s" || id.StartsWith("dpr")) return base.Reply(line, medium);
            if (!_values.ContainsKey(id) || parts.Length > 2) return Frame("unknown command\r");
            if (parts.Length == 2)
            {
                _values[id] = parts[1];
                // The measured value takes the set point at once, whereas a real controller
                // reports what its sensor reads.
                if (id == "set") _values["mess"] = parts[1];
                return Frame("");
            }
            if (id == "fbreak" || id == "sstd") return Frame("");
            string value = id == "stat" ? StatusWord(_values, true).ToString(Invariant) : id == "mess" ? Measurement() : _values[id];
            return Frame(id + "," + value + "\r");
        }

        protected override string Reports(int medium)
        {
            return null;
        }

        private string Measurement()
        {
            string text = FormatMeasurement(_values);
            return _values["setg"] == "1" || _values["setf"] == "1" ? float.Parse(text, Invariant).ToString("0.000000E+000", Invariant) : text;
        }
    }
}
