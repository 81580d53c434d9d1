/*
 * The topmost preview window shown during a pick. startPicker creates a CursorWindow, whose hooks
 * call pickColor on each mouse move and pickAndSaveColor on a click. Each call grabs a 5×5 screen
 * patch and formats its center pixel into the Color text in App.Prefs.Format, and pickColor also
 * moves the window beside the pointer. Closing the window by any route releases the CursorWindow
 * and restores the arrow cursor, and finalize also reports the outcome through the callback given
 * to startPicker.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using ToolboxCommon;
using Color = System.Windows.Media.Color;
using static ToolboxCommon.Win32Api;

namespace MeasureColor
{
    public partial class PickWindow : Window
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(string), typeof(PickWindow), new UIPropertyMetadata(""));
        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private Action<bool> _finished;
        private CursorWindow _cursorWindow;
        internal IntPtr Handle { get; private set; }
        /// <summary>
        /// Callers offset the capture origin by 2 so the pointer pixel sits at the center of the
        /// 5×5 patch: a pointer at (100, 50) captures from (98, 48).
        /// </summary>
        private ScreenCapturer _capturer = new ScreenCapturer(5, 5);

        public PickWindow()
        {
            InitializeComponent();
            DataContext = this;
            _preview.Source = _capturer.ImageSource;
        }

        internal bool startPicker(Action<bool> finished)
        {
            _cursorWindow = new CursorWindow(this);
            // A failed CursorWindow may still hold hooks, so it is closed before returning false;
            // the window is not shown and the callback is not stored.
            if (!_cursorWindow.IsValid)
            {
                closeCursorWindow();
                return false;
            }
            _finished = finished;
            Mouse.OverrideCursor = Cursors.Cross;
            Show();
            return true;
        }

        private void closeCursorWindow()
        {
            if (_cursorWindow != null)
            {
                _cursorWindow.close();
                _cursorWindow = null;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource hs = PresentationSource.FromVisual(this) as HwndSource;
            // CursorHelper.setCursor needs this native handle to move the window with
            // SetWindowPos.
            Handle = hs.Handle;
            Width = (int)App.Prefs.Format;
            #region window styling
            WindowStyles flags = (WindowStyles)(int)GetWindowLong(Handle, SWL_Index.GWL_EXSTYLE);
            flags |= WindowStyles.WS_EX_LAYERED | WindowStyles.WS_EX_TOOLWINDOW | WindowStyles.WS_EX_TOPMOST;
            SetWindowLong(Handle, SWL_Index.GWL_EXSTYLE, (IntPtr)(int)flags);

            // Policy value 2 enables non-client rendering, so DWM draws frame effects for this
            // window.
            int renderingPolicy = 2;
            DwmSetWindowAttribute(Handle, DwmWindowAttribute.DWMWA_NCRENDERING_POLICY,
                        ref renderingPolicy, Marshal.SizeOf(typeof(int)));

            RECT margins = new RECT() { bottom = 1 };
            DwmExtendFrameIntoClientArea(Handle, ref margins);
            #endregion
            POINT pt;
            GetCursorPos(out pt);
            // Samples the pixel under the pointer once, so the window has a position and a color
            // before the first mouse move arrives.
            pickColor(pt);
        }

        internal void pickColor(POINT pt)
        {
            Activate();
            CursorHelper.setCursor(this, pt);
            _capturer.copyScreen(pt.x - 2, pt.y - 2);
            Color = ColorEngine.colorTransformer(_capturer.CenterColor, App.Prefs.Format);
        }

        internal void pickAndSaveColor(POINT pt)
        {
            _capturer.copyScreen(pt.x - 2, pt.y - 2);
            // The pixel is read at once and copied into a local, so the dispatcher work uses the
            // clicked color even if later captures run first.
            Color color  = _capturer.CenterColor;
            Utils.execInDispatcher(() =>
            {
                Color = ColorEngine.colorTransformer(color, App.Prefs.Format);
                App.Prefs.ChosenColor = color;
                finalize(true);
            });
        }

        public void finalize(bool normallyFinished)
        {
            // The hooks are removed before the callback and Close, so no further mouse events call
            // back into a closing window.
            closeCursorWindow();
            Mouse.OverrideCursor = Cursors.Arrow;
            _finished?.Invoke(normallyFinished);
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Repeats finalize's cleanup for closes that skip finalize; the second
            // closeCursorWindow call does nothing because the field is already null.
            closeCursorWindow();
            Mouse.OverrideCursor = Cursors.Arrow;
            base.OnClosing(e);
        }

        internal FrameworkElement PreviewControl => _contentGrid;

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            WindowTweaks.enableWindowBlur(this);
        }
    }
}
