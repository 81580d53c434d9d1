/*
 * Turns on a blur-behind accent for a WPF window. enableWindowBlur copies an accent policy into
 * unmanaged memory and points a composition-attribute record at it, then hands that record to
 * user32 with the window's handle. Any exception is logged and swallowed, and the memory is always
 * freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ToolboxCommon
{
    /// <summary>Visual tweaks of a WPF window that WPF has no property for.</summary>
    public static partial class WindowTweaks
    {
        [StructLayout(LayoutKind.Sequential)]
        struct AccentPolicy
        {
            public int AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }

        const int WCA_ACCENT_POLICY = 19;
        const int ACCENT_ENABLE_BLURBEHIND = 3;

        [DllImport("user32.dll")]
        static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>Blurs what lies behind the window's transparent parts.</summary>
        public static void enableWindowBlur(Window window)
        {
            var accent = new AccentPolicy { AccentState = ACCENT_ENABLE_BLURBEHIND };
            // The native side reads SizeOfData bytes from Data, so this is the marshalled size of
            // the struct: 16 bytes for its four ints.
            int size = Marshal.SizeOf(accent);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the block comes fresh from AllocHGlobal and holds no
                // earlier structure to release.
                Marshal.StructureToPtr(accent, ptr, false);
                var data = new WindowCompositionAttributeData { Attribute = WCA_ACCENT_POLICY, Data = ptr, SizeOfData = size };
                // Handle is zero until the window's HWND exists, so the call only has an effect
                // once the window has been created.
                SetWindowCompositionAttribute(new WindowInteropHelper(window).Handle, ref data);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to enable window blur: {0}", e.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
