// Stand-in for the NV40/1 amplifier: an empty command answers the prompt, "rd" reads back the
// output that "wr" set, "i1/i0" switch remote control, "cl/ol" the loop; a rejected command or
// value answers "err,<code>".
using System.Globalization;

namespace DeviceStandIns
{
    public sealed class Nv40StandIn : StandInDevice
    {
        private float _output;
        private bool _closedLoop;

        protected override string Reply(string line, int medium)
        {
            if (line.Length == 0)
            {
                return "NV1CL V4.30>";
            }
            string[] parts = line.Split(',');
            if (parts[0].Length > 3)
            {
                return Error(2);
            }
            switch (parts[0])
            {
                case "rd":
                    return parts.Length != 1 ? Error(4) : "rd," + _output.ToString("0.000", CultureInfo.InvariantCulture) + "\r";
                case "wr":
                    float value;
                    if (parts.Length != 2) return Error(parts.Length < 2 ? 6 : 4);
                    if (parts[1].Length > 8) return Error(3);
                    if (!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return Error(5);
                    float minimum = _closedLoop ? 0f : -20f, maximum = _closedLoop ? 80f : 130f;
                    if (value < minimum || value > maximum) return Error(7);
                    _output = value;
                    return "";
                case "i1": case "i0": return "";
                case "cl": _closedLoop = true; return "";
                case "ol": _closedLoop = false; return "";
                default: return Error(1);
            }
        }

        private static string Error(int code)
        {
            return "err," + code.ToString("00") + "\r";
        }
    }
}
