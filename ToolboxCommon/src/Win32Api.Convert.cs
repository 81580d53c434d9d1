using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolboxCommon
{
    public static partial class Win32Api
    {
        /// <summary>What AssocQueryString asks about an extension's program (ASSOCSTR values).</summary>
        public enum AssocStr
        {
            Command = 1,
            Executable = 2,
            FriendlyAppName = 4,
            AppID = 21,
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "AssocQueryStringW")]
        static extern uint AssocQueryStringNative(uint flags, AssocStr str, string assoc, string extra, StringBuilder result, ref uint size);

        /// <summary>The association string of an extension (".mp3"); null when it has none.</summary>
        public static string AssocQueryString(AssocStr str, string extension)
        {
            try
            {
                uint size = 0;
                AssocQueryStringNative(0x40 /* ASSOCF_NOTRUNCATE */, str, extension, null, null, ref size);
                if (size == 0)
                    return null;
                var result = new StringBuilder((int)size);
                return AssocQueryStringNative(0x40, str, extension, null, result, ref size) == 0 ? result.ToString() : null;
            }
            catch (Exception e)
            {
                Logging.PTLog("AssocQueryString {0} {1}: {2}", str, extension, e.Message);
                return null;
            }
        }
    }
}
