/*
 * A small tip window, bound to the recorder, that sizes itself to its text and sits centred just
 * above the bottom of the work area. It talks to another window through one custom message.
 * Receiving that message with a window handle in lParam registers that window as the peer. From
 * then on, mouse enter and leave are posted to the peer with wParam 1 or 0. Handle exposes this
 * window's HWND, creating it if needed, so the other side can address it.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Interop;
using System.Windows.Media;

using ToolboxCommon;

namespace RecordCommon
{
    public partial class FloatingWindow : AuxWindow
    {
        [DllImport("user32.dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode)]
        static extern IntPtr PostMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);

        /// <summary>
        /// WM_USER (1024) plus 66; both windows must use the same id.
        /// </summary>
        private const int WM_FLOATING_WND_MSG = 1024 + 66;
        private IntPtr _pickerHwnd = IntPtr.Zero;

        public FloatingWindow()
        {
            InitializeComponent();
            DataContext = RecordApplication.Recorder;
            acceptClose();
        }

        internal FloatingWindow(string tipText) : this()
        {
            _textBlock.Text = tipText;
            updateSize();
        }

        internal void updateSize()
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            double dpiScale = dpi.PixelsPerDip;

            // First, measure the text to set the initial width
            var formattedText = new FormattedText(
                _textBlock.Text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(_textBlock.FontFamily, _textBlock.FontStyle, _textBlock.FontWeight, _textBlock.FontStretch),
                _textBlock.FontSize,
                _textBlock.Foreground,
                dpiScale);

            // The starting width is the measured text width plus the horizontal margins of the
            // text block.
            double childWidth = formattedText.Width + _textBlock.Margin.Left + _textBlock.Margin.Right;

            Width = childWidth + 12d;

            // Left/Top alignment keeps the grid at its desired size instead of stretching it, so
            // its ActualWidth and ActualHeight after Arrange reflect the content. Stretch is
            // restored afterwards.
            _contentGrid.HorizontalAlignment = HorizontalAlignment.Left;
            _contentGrid.VerticalAlignment = VerticalAlignment.Top;

            _contentGrid.Measure(new Size(childWidth, double.PositiveInfinity));

            _contentGrid.Arrange(new Rect(new Point(), _contentGrid.DesiredSize));

            // The 12 units added here are the same padding used for the starting width.
            Width = _contentGrid.ActualWidth + 12;
            Height = _contentGrid.ActualHeight;

            _contentGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            _contentGrid.VerticalAlignment = VerticalAlignment.Stretch;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Add the hook
            ((HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProcHook);

            // The vertical device scale: 1.5 at 150% gives a gap of 96 / 1.5 * 0.4 = 25.6 DIPs
            // above the work-area bottom.
            double dpiScale = ((HwndSource)PresentationSource.FromVisual(this)).CompositionTarget.TransformToDevice.M22;

            double workAreaBottom = SystemParameters.WorkArea.Bottom;
            // Centres on the primary screen, whatever monitor the work area belongs to.
            double screenWidthCenter = SystemParameters.PrimaryScreenWidth / 2;

            Top = workAreaBottom - ActualHeight - ((96 / dpiScale) * 0.4);
            Left = screenWidthCenter - (ActualWidth / 2);

        }

        private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_FLOATING_WND_MSG)
            {
                handled = true;
                // The lParam of this message is taken as the peer window's handle, and the message
                // is marked handled.
                _pickerHwnd = lParam;
            }

            return IntPtr.Zero;
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (_pickerHwnd != IntPtr.Zero)
                PostMessage(_pickerHwnd, WM_FLOATING_WND_MSG, new IntPtr(1), IntPtr.Zero);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_pickerHwnd != IntPtr.Zero)
                PostMessage(_pickerHwnd, WM_FLOATING_WND_MSG, new IntPtr(0), IntPtr.Zero);
        }

        internal IntPtr Handle => new WindowInteropHelper(this).EnsureHandle();
    }

}
