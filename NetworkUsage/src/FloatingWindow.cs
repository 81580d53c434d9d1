/*
 * Shows the always-on-top floating speed readout and lets the user drag it with snapping to screen
 * edges. OnSourceInitialized hides the window from the taskbar, removes the system menu and places
 * it at a saved or default position. A left-button press records the grab offset, builds a
 * per-monitor DPI table and takes Win32 mouse capture. wndProcHook then moves the window on each
 * WM_MOUSEMOVE and ends the drag on button release. The position is saved on close and read back
 * at the next start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ToolboxCommon;

namespace NetworkUsage {
  public partial class FloatingWindow: Window, ISpeedView {
    /// <summary>
    /// Snap distance in WPF device-independent units: a window edge within 16 units of a bounds
    /// edge is pulled onto it.
    /// </summary>
    private const double ELASTIC_DIST = 16;
    /// <summary>
    /// Cursor offset inside the window at button press, in WPF units; a non-null value is what
    /// marks a drag as active.
    /// </summary>
    private Point? _dragStart;
    /// <summary>
    /// Filled by prepareMonitorsList at each button press, so the drag uses the current monitor
    /// layout.
    /// </summary>
    private List<Monitor> _monitors;

    private bool IsInDrag {
      get { return _dragStart.HasValue; }
    }

    /// <summary>
    /// Native handle, valid only once OnSourceInitialized has run; the Win32 capture, activation
    /// and topmost calls all use it.
    /// </summary>
    private IntPtr _handle = IntPtr.Zero;

    public FloatingWindow() {
      InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e) {
      base.OnSourceInitialized(e);

      // The hook is what receives WM_MOUSEMOVE and WM_LBUTTONUP while the Win32 capture set in
      // OnMouseLeftButtonDown is held.
      HwndSource hWndSource = PresentationSource.FromVisual(this) as HwndSource;
      hWndSource.AddHook(new HwndSourceHook(wndProcHook));
      _handle = hWndSource.Handle;

      // remove window from taskbar, but keep on top
      var style = (Win32Api.WindowStyles) (int) Win32Api.GetWindowLong(_handle, Win32Api.SWL_Index.GWL_EXSTYLE);
      Win32Api.SetWindowLong(_handle, Win32Api.SWL_Index.GWL_EXSTYLE, (IntPtr) ((uint) style | (uint) Win32Api.WindowStyles.WS_EX_TOOLWINDOW | (uint) Win32Api.WindowStyles.WS_EX_TOPMOST));

      // hide Sys Menu from the window caption
      var sysMenuStyles = (long) Win32Api.GetWindowLong(_handle, Win32Api.SWL_Index.GWL_STYLE);
      Win32Api.SetWindowLong(_handle, Win32Api.SWL_Index.GWL_STYLE, (IntPtr) (sysMenuStyles & ~((long) Win32Api.WindowStyles.WS_SYSMENU)));

      // A saved position is used only if its point lies on an active monitor; otherwise the window
      // is placed relative to the main window or the work area.
      if (!moveToSavedPos()) {
        moveToDefaultPos();
      }

      // enable acrylic blur
      WindowTweaks.enableWindowBlur(this);
    }

    protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e) {
      base.OnQueryContinueDrag(e);
    }

    private void onMainWndBtnClick(object sender, RoutedEventArgs e) {
      NUApp.MainWindow.forceShow();
    }

    private void onExitMenuClick(object sender, RoutedEventArgs e) {
      NUApp.quit();
    }

    /// <summary>
    /// Maximizing is undone at once, so the readout keeps its fixed size.
    /// </summary>
    protected override void OnStateChanged(EventArgs e) {
      base.OnStateChanged(e);
      if (WindowState == WindowState.Maximized) {
        WindowState = WindowState.Normal;
      }
    }

    /// <summary>
    /// Marking the event handled and taking Win32 capture sends the following moves to wndProcHook
    /// even when the cursor leaves the window.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
      e.Handled = true;
      _dragStart = e.GetPosition(this);
      prepareMonitorsList();
      Win32Api.SetActiveWindow(_handle);
      Win32Api.SetCapture(_handle);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
      base.OnClosing(e);
      savePos(); // remember position on last exit
    }

    private void savePos() {
      NUApp.Prefs.saveFloatingPosition(new Point(Left, Top));
    }

    /// <summary>
    /// Only the saved top-left point is checked against the screens, so the rest of the window may
    /// still lie off-screen.
    /// </summary>
    private bool moveToSavedPos() {
      var pt = NUApp.Prefs.getFloatingPosition();
      if (!pt.HasValue || !isPtInAnyScreen(pt.Value)) {
        return false;
      }
      Left = pt.Value.X;
      Top = pt.Value.Y;
      return true;
    }

    private void moveToDefaultPos() {
      // Measuring with unlimited space fills DesiredSize before the first layout pass, so the size
      // can be used here already.
      Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

      var mainWnd = NUApp.MainWindow;
      if (mainWnd.WindowState != WindowState.Minimized) {
        // Centres the window horizontally on the right edge of the networks panel: a 200-wide
        // window sits 100 units left of that edge.
        Left = mainWnd.Left + MainWindow.NETWORKS_PANEL_SIZE.Width - DesiredSize.Width / 2;
        Top = mainWnd.Top + MainWindow.NETWORKS_PANEL_SIZE.Height - 24; // under the main window status line
      } else {
        // With the main window minimized, the window goes to the bottom-right corner of the work
        // area.
        var area = SystemParameters.WorkArea;
        Left = area.Right - DesiredSize.Width;
        Top = area.Bottom - DesiredSize.Height;
      }
    }

    /// <summary>
    /// Each range is half-open, so a point on a monitor's right or bottom edge counts as outside
    /// it.
    /// </summary>
    private bool isPtInAnyScreen(Point pt) {
      foreach (var mon in MonitorHelper.RetrieveActiveDisplayMonitors()) {
        if (pt.X >= mon.xPos && pt.X < mon.width + mon.xPos && pt.Y >= mon.yPos && pt.Y < mon.yPos + mon.height) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Each monitor rectangle arrives in physical pixels. It is divided by the effective-DPI scale
    /// so it can be compared with WPF window coordinates.
    /// </summary>
    private void prepareMonitorsList() {
      _monitors = new List<Monitor>();
      MonitorEnumProc callback = (IntPtr mon, IntPtr dc, IntPtr rectPtr, IntPtr data) => {
        var m = new Monitor();
        m.handle = mon;
        var rect = Marshal.PtrToStructure<Win32Api.RECT>(rectPtr);
        m.rect = new Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
        GetDpiForMonitor(mon, 0, out var dpiX, out var dpiY);// 0 - effective dpi
        // Effective DPI over 96 gives the scale: 144 DPI gives 1.5.
        m.dpi = new DpiScale(dpiX / 96.0, dpiY / 96.0);
        // For example, a 2880-pixel-wide monitor at scale 1.5 becomes 1920 units wide.
        m.scaledRect = new Rect(m.rect.Left / m.dpi.DpiScaleX, m.rect.Top / m.dpi.DpiScaleY, m.rect.Width / m.dpi.DpiScaleX, m.rect.Height / m.dpi.DpiScaleY);
        _monitors.Add(m);
        return true;
      };

      // The enumeration runs synchronously, so the local callback delegate stays alive for every
      // callback.
      EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);
    }

    private IntPtr wndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
      switch (msg) {
        case (int)Win32Api.Messages.WM_MOUSEMOVE: {
          if (IsInDrag) {
            // Bit 1 of wParam is the left-button flag, so a release that sent no WM_LBUTTONUP
            // still ends the drag on the next move.
            if ((wParam.ToInt32() & 1) == 0) // no left button pressed
            {
              finalizeDrag();
            } else {
              updateDrag();
            }

            handled = true;
          }
          break;
        }
        case (int)Win32Api.Messages.WM_LBUTTONUP: {
          if (IsInDrag) {
            finalizeDrag();
            handled = true;
          }
          break;
        }
      }
      return IntPtr.Zero;
    }

    private void finalizeDrag() {
      updateDrag();
      // Both WPF and Win32 capture are released, and clearing _dragStart afterwards stops the hook
      // from treating later moves as a drag.
      Mouse.Capture(null);
      Win32Api.ReleaseCapture();
      _dragStart = null;
    }

    /// <summary>
    /// Moves the window to follow the cursor. If the cursor is over no known monitor, the window
    /// stays where it is.
    /// </summary>
    private void updateDrag() {
      var pt = getMouseScreenPoint();
      var mon = getMonitorForPoint(pt);
      if (mon != null) {
        // Cursor coordinates are physical pixels. Dividing by the monitor's scale gives WPF units:
        // at 1.5, x 3000 becomes 2000, and a grab offset of 10 then gives Left 1990.
        pt.X /= mon.dpi.DpiScaleX;
        pt.Y /= mon.dpi.DpiScaleY;
        pt -= (Vector)_dragStart;

        var center = pt + new Vector(ActualWidth / 2, ActualHeight / 2);
        var work = SystemParameters.WorkArea;
        // The work area belongs to the primary display. When the window centre lies on it, the
        // window snaps to it so it avoids the taskbar; on other monitors it snaps to the full
        // scaled monitor rectangle.
        if (work.Contains(center)) {
          applyElastic(ref pt, work);
        } else {
          applyElastic(ref pt, mon.scaledRect);
        }

        Left = pt.X;
        Top = pt.Y;
      }
    }

    /// <summary>
    /// Topmost is set again on each measurement, without moving, resizing or activating the window.
    /// </summary>
    internal void updateMeasurement(Measurement smooth) {
      SpeedViewManager.updateView(this, smooth, true);
      // Topmost set with SetWindowPos, because the WPF window attribute does not behave well with later call to SetParent()
      Win32Api.SetWindowPos(_handle, Win32Api.HWND_TOPMOST, 0, 0, 0, 0, Win32Api.SetWindowPosFlags.SWP_NOSIZE | Win32Api.SetWindowPosFlags.SWP_NOACTIVATE | Win32Api.SetWindowPosFlags.SWP_SHOWWINDOW | Win32Api.SetWindowPosFlags.SWP_NOMOVE);
    }

    /// <summary>
    /// Returns physical screen pixels, not WPF units.
    /// </summary>
    internal Point getMouseScreenPoint() {
      Win32Api.POINT p;
      Win32Api.GetCursorPos(out p);
      return new Point(p.x, p.y);
    }

    /// <summary>
    /// Compares against the unscaled pixel rectangles and returns the first match. It needs
    /// _monitors to be filled first by prepareMonitorsList.
    /// </summary>
    internal Monitor getMonitorForPoint(Point pt) {
      foreach (var mon in _monitors) {
        if (mon.rect.Contains(pt)) {
          return mon;
        }
      }

      return null;
    }

    /// <summary>
    /// Each edge is checked on its own. The right and bottom checks come last, so they win when
    /// both opposite edges are within range, e.g. Right 1920, width 200, X 1710 gives 1720.
    /// </summary>
    private void applyElastic(ref Point pt, Rect bounds) {
      if (Math.Abs(pt.X - bounds.Left) <= ELASTIC_DIST) {
        pt.X = bounds.Left;
      }

      if (Math.Abs(pt.Y - bounds.Top) <= ELASTIC_DIST) {
        pt.Y = bounds.Top;
      }

      if (Math.Abs(pt.X + ActualWidth - bounds.Right) <= ELASTIC_DIST) {
        pt.X = bounds.Right - ActualWidth;
      }

      if (Math.Abs(pt.Y + ActualHeight - bounds.Bottom) <= ELASTIC_DIST) {
        pt.Y = bounds.Bottom - ActualHeight;
      }
    }

    /// <summary>
    /// These properties expose the XAML elements through ISpeedView, so SpeedViewManager can fill
    /// in the readout values.
    /// </summary>
    public Panel OneValuePanel {
      get { return _oneValueGrid; }
    }

    public Panel TwoValuesPanel {
      get { return _twoValuesGrid; }
    }

    public TextBlock OneValueSign {
      get { return _valueSign; }
    }

    public TextBlock OneValueText {
      get { return _valueTxt; }
    }

    public TextBlock UploadValueText {
      get { return _uploadTxt; }
    }

    public TextBlock DownloadValueText {
      get { return _downloadTxt; }
    }

    /// <summary>
    /// One entry per display for the length of a drag.
    /// </summary>
    internal class Monitor {
      internal IntPtr handle;
      /// <summary>
      /// In physical pixels, as reported by EnumDisplayMonitors.
      /// </summary>
      internal Rect rect;
      /// <summary>
      /// rect divided by dpi, in WPF units, used as snapping bounds.
      /// </summary>
      internal Rect scaledRect;
      internal DpiScale dpi;
    }

    [DllImport("Shcore.dll", SetLastError = true)]
    private static extern uint GetDpiForMonitor(IntPtr hmonitor, int dpiType, out int dpiX, out int dpiY);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

    /// <summary>
    /// Returning true from the callback lets the enumeration continue to the next monitor.
    /// </summary>
    private delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr rect, IntPtr dwData);
  }
}
