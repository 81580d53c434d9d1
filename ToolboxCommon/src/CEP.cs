using System.Collections.Generic;
using System.Linq;

namespace ToolboxCommon
{
    /// <summary>Values of one usage event.</summary>
    public class CEPDictionary : Dictionary<string, object>
    {
    }

    /// <summary>
    /// Usage events: each is written to the tool's log as its action and its values.
    /// </summary>
    public static partial class CEP
    {
        public const string ACTION_LAUNCH = "Launch";
        public const string ACTION_QUIT = "Quit";
        public const string ACTION_OPEN_WINDOW = "OpenWindow";
        public const string ACTION_START = "Start";
        public const string ACTION_STOP = "Stop";

        public static void log(string action, CEPDictionary values = null, CEPDictionary extra = null)
        {
            Logging.PTLog("CEP {0}{1}{2}", action, format(values), format(extra));
        }

        static string format(CEPDictionary values)
        {
            if (values == null || values.Count == 0)
                return string.Empty;
            return " {" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }
    }
}
