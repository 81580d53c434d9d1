/*
 * Runs the capture phase of a color pick. It installs global low-level keyboard and mouse hooks
 * and shows a small borderless native window, registered with the cross cursor, centered under the
 * pointer. Each mouse move re-centers that window and asks the owning PickWindow to preview the
 * pixel, and a left or right button press asks it to pick and save. Escape finalizes the owner as
 * cancelled through the dispatcher. The owner checks IsValid after construction to learn whether
 * setup worked, and close or the finalizer tears everything down.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace MeasureColor
{
    class CursorWindow
    {
        /// <summary>
        /// Resource id of the system cross cursor, loaded with a null instance handle.
        /// </summary>
        private const int IDC_CROSS = 32515;

        private IntPtr _keyboardHook;
        private IntPtr _mouseHook;

        /// <summary>
        /// Width and height of the native window in pixels, centered on the pointer: a pointer at
        /// (500, 300) puts its corner at (460, 260).
        /// </summary>
        private const int WND_SIZE = 80;
        private IntPtr _handle;
        private static ushort _wndClassAtom;
        /// <summary>
        /// Static, so the wndProc delegate in the class record stays reachable for as long as the class
        /// is registered.
        /// </summary>
        private static WNDCLASSEX _wndClass;

        #region hooks
        //wParam message type 
        public enum MouseMessages : int
        {
            WM_MOUSEMOVE = 0x0200,
            WM_LBUTTONDOWN = 0x0201,
            WM_RBUTTONDOWN = 0x0204
        }

        // keyboard hook stuff
        [StructLayout(LayoutKind.Sequential)]
        public class KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        //mouse hook stuff
        private struct MSLLHOOKSTRUCT
        {
            /// <summary>
            /// Layout mirrors the native low-level mouse hook record that lParam points to, with pt
            /// in screen coordinates.
            /// </summary>
            public Win32Api.POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// These delegates are kept in fields because native code holds function pointers to them
        /// while the hooks are installed, and a collected delegate would leave a hook calling freed
        /// code.
        /// </summary>
        private HookProc _keyboardHandler;
        private HookProc _mouseHandler;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int hookType, HookProc lpfn, IntPtr hMod, uint dwThreadId);
        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);
        #endregion

        #region window creation

        // window creation stuff
        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WNDCLASSEX
        {
            internal int cbSize;
            internal uint style;
            [MarshalAs(UnmanagedType.FunctionPtr)] internal WndProc lpfnWndProc;
            internal int cbClsExtra;
            internal int cbWndExtra;
            internal IntPtr hInstance;
            internal IntPtr hIcon;
            internal IntPtr hCursor;
            internal IntPtr hbrBackground;
            internal string lpszMenuName;
            internal string lpszClassName;
            internal IntPtr hIconSm;
            internal static WNDCLASSEX create()
            {
                WNDCLASSEX cls = new WNDCLASSEX();
                cls.cbSize = Marshal.SizeOf<WNDCLASSEX>();
                cls.hInstance = Process.GetCurrentProcess().MainModule.BaseAddress; // as in GetModuleHandle(NULL)
                return cls;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(uint dwExStyle, int classAtom, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr pvParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U2)]
        private static extern ushort RegisterClassEx([In] ref WNDCLASSEX cls);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        private static ushort WndClassAtom
        {
            get
            {
                // The class is registered on first use only. An atom of 0 means not registered
                // yet, and a failed registration also leaves 0, so the next access tries again.
                if (_wndClassAtom == 0)
                {
                    _wndClass = WNDCLASSEX.create();
                    _wndClass.lpszClassName = "CursorWindowClass";
                    _wndClass.lpfnWndProc = wndProc;
                    _wndClass.hCursor = LoadCursor(IntPtr.Zero, IDC_CROSS);
                    _wndClassAtom = RegisterClassEx(ref _wndClass);
                }
                return _wndClassAtom;
            }
        }

        /// <summary>
        /// The window needs no custom painting or input handling, so every message takes the
        /// default path.
        /// </summary>
        private static IntPtr wndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }
        #endregion

        #region construction etc.
        internal CursorWindow(PickWindow owner)
        {
            Owner = owner;
            Win32Api.POINT center;
            // If either hook cannot be installed, no window is created, _handle stays zero and
            // IsValid reports false. A failed CreateWindowEx also leaves _handle zero, and the
            // hooks then stay installed until close.
            if (setupHooks())
            {
                Win32Api.GetCursorPos(out center);
                // A tool window with a zero parent, so it gets no taskbar button and is not owned
                // by the WPF window.
                _handle = CreateWindowEx(
                    Win32Api.WS_EX_TOOLWINDOW | Win32Api.WS_EX_TRANSPARENT,
                    WndClassAtom, "", Win32Api.WS_POPUP,
                    center.x - WND_SIZE / 2, center.y - WND_SIZE / 2, WND_SIZE, WND_SIZE,
                    IntPtr.Zero, IntPtr.Zero, _wndClass.hInstance, IntPtr.Zero);
                Win32Api.ShowWindow(_handle, Win32Api.SW_SHOW);
            }
        }

        private bool setupHooks()
        {
            _keyboardHandler = keyboardHookHandler;
            _mouseHandler = mouseHookHandler;

            IntPtr hInstance = Process.GetCurrentProcess().MainModule.BaseAddress; // as in GetModuleHandle(NULL)

            // Thread id 0 makes the hooks global. Their callbacks run on this thread, which has to
            // keep pumping messages for system input to keep flowing.
            _keyboardHook = SetWindowsHookEx(Win32Api.WH_KEYBOARD_LL, _keyboardHandler, hInstance, 0);
            if (_keyboardHook == IntPtr.Zero)
            {
                return false;
            }

            _mouseHook = SetWindowsHookEx(Win32Api.WH_MOUSE_LL, _mouseHandler, hInstance, 0);
            if (_mouseHook == IntPtr.Zero)
            {
                // Only the keyboard hook exists at this point, and releaseHooks skips the zero
                // mouse handle.
                releaseHooks();
                return false;
            }
            return true;
        }

        ~CursorWindow()
        {
            // Runs on the finalizer thread if close was never called. A second close does nothing
            // more, because close and releaseHooks both zero their handles.
            close();
        }
        #endregion

        internal bool IsValid => _handle != IntPtr.Zero;
        internal PickWindow Owner { get; private set; }

        internal void close()
        {
            releaseHooks();
            if (_handle != IntPtr.Zero)
            {
                DestroyWindow(_handle);
                _handle = IntPtr.Zero;
            }
        }

        internal void moveWindow(Win32Api.POINT center)
        {
            int x = center.x - WND_SIZE / 2;
            int y = center.y - WND_SIZE / 2;
            // Unlike the first placement, this passes flags of 0, so every move also reapplies
            // topmost order and the 80-pixel size.
            Win32Api.SetWindowPos(_handle, Win32Api.HWND_TOPMOST, x, y, WND_SIZE, WND_SIZE, 0);
        }

        #region hook handlers

        /// <summary>
        /// Only key-down events with HC_ACTION are examined, and only Escape acts. Every event,
        /// Escape included, is still passed on through CallNextHookEx, so other applications
        /// receive it too.
        /// </summary>
        private IntPtr keyboardHookHandler(int code, IntPtr wParam, IntPtr lParam)
        {
            if (code == Win32Api.HC_ACTION)
            {
                int msg = wParam.ToInt32();
                if (msg == Win32Api.WM_KEYDOWN)
                {
                    try
                    {
                        KBDLLHOOKSTRUCT key = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
                        if (key.vkCode == Win32Api.VK_ESCAPE)
                        {
                            cancelCapture();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to read the hook data removes both hooks, so no more input
                        // reaches the picker; the owner is not finalized here.
                        Logging.PTLog(String.Format("Failed to process keyboard hook message: {0}", ex));
                        releaseHooks();
                    }
                }
            }
            return CallNextHookEx(_keyboardHook, code, wParam, lParam);
        }

        private void cancelCapture()
        {
            // finalize closes windows and invokes the owner's callback, so it is handed to
            // Utils.execInDispatcher instead of running inside the hook callback.
            Utils.execInDispatcher(() => Owner.finalize(false));
        }

        private IntPtr mouseHookHandler(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Negative codes are passed on untouched. Moves and left or right presses are handled,
            // other mouse messages are ignored, and none is swallowed.
            if (nCode >= 0)
            {
                try
                {
                    MSLLHOOKSTRUCT hookStruct = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                    switch ((MouseMessages)(int)wParam)
                    {
                        case MouseMessages.WM_MOUSEMOVE:
                            processMousePosition(hookStruct.pt, false);
                            break;
                        case MouseMessages.WM_LBUTTONDOWN:
                        case MouseMessages.WM_RBUTTONDOWN:
                            processMousePosition(hookStruct.pt, true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logging.PTLog(String.Format("Failed to process mouse hook message: {0}", ex));
                    releaseHooks();
                }
            }
            return CallNextHookEx(_mouseHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// On both moves and clicks, the cursor window follows the pointer before the owner
        /// samples, and save chooses the finishing call.
        /// </summary>
        private void processMousePosition(Win32Api.POINT pt, bool save)
        {
            moveWindow(pt);
            if (save)
                Owner.pickAndSaveColor(pt);
            else
                Owner.pickColor(pt);
        }

        internal void releaseHooks()
        {
            // The handles are copied and the fields zeroed before unhooking, so a repeated call
            // from close, a handler failure or the finalizer finds nothing to release.
            IntPtr hhm = _mouseHook;
            IntPtr hhk = _keyboardHook;
            _mouseHook = IntPtr.Zero;
            _keyboardHook = IntPtr.Zero;
            try
            {
                if (hhm != IntPtr.Zero)
                {
                    // If Windows refuses to remove a hook, the Win32 error is logged and the whole
                    // application shuts down. Each hook has its own try block, so an exception on
                    // the first does not skip the second.
                    if (!UnhookWindowsHookEx(hhm))
                    {
                        Logging.PTLog(String.Format("Failed to unhook mouseHook. Error={0}", Marshal.GetLastWin32Error()));
                        Application.Current.Shutdown();
                    }
                    hhm = IntPtr.Zero;
                }
            }
            catch { }
            try
            {
                if (hhk != IntPtr.Zero)
                {
                    if (!UnhookWindowsHookEx(hhk))
                    {
                        Logging.PTLog(String.Format("Failed to unhook keyboardHook. Error={0}", Marshal.GetLastWin32Error()));
                        Application.Current.Shutdown();
                    }
                    hhk = IntPtr.Zero;
                }
            }
            catch { }
        }
        #endregion
    }
}
