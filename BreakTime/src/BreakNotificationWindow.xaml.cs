/*
 * Shows a break notification pinned to the bottom-right corner of the work area, with text fields
 * and buttons bound to this window's own dependency properties. The constructor picks a width
 * based on the UI language. onLoad adds a no-activate window style and hands layout to
 * Utils.execInDispatcher. prepareWindow then collapses empty controls, measures the height at the
 * fixed width, positions the window and only then makes it visible. User actions reach the owner
 * through Clicked as a ClickType, and the action button's type depends on IsCompleted, which the
 * caller sets.
 */
using StateCommon;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ToolboxCommon;

namespace BreakTime
{
    public partial class BreakNotificationWindow : AuxWindow
    {
        /// <summary>
        /// Every text property defaults to an empty string, so a control whose text is never
        /// assigned is collapsed by generateNotifWindow.
        /// </summary>
        public static readonly DependencyProperty AppNameProp = DependencyProperty.Register("AppName", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty NotifTitleProp = DependencyProperty.Register("NotifTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty SubtitleProp = DependencyProperty.Register("Subtitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty InformativeTextProp = DependencyProperty.Register("InformativeText", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ActionButtonTitleProp = DependencyProperty.Register("ActionButtonTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty OtherButtonTitleProp = DependencyProperty.Register("OtherButtonTitle", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public static readonly DependencyProperty LogoImagePathProp = DependencyProperty.Register("LogoImagePath", typeof(string), typeof(BreakNotificationWindow), new UIPropertyMetadata(""));
        public event Action<ClickType> Clicked;

        public string AppName
        {
            get { return (string)GetValue(AppNameProp); }
            set { SetValue(AppNameProp, value); }
        }

        public string NotifTitle
        {
            get { return (string)GetValue(NotifTitleProp); }
            set { SetValue(NotifTitleProp, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProp); }
            set { SetValue(SubtitleProp, value); }
        }

        public string InformativeText
        {
            get { return (string)GetValue(InformativeTextProp); }
            set { SetValue(InformativeTextProp, value); }
        }

        public string ActionButtonTitle
        {
            get { return (string)GetValue(ActionButtonTitleProp); }
            set { SetValue(ActionButtonTitleProp, value); }
        }

        public string OtherButtonTitle
        {
            get { return (string)GetValue(OtherButtonTitleProp); }
            set { SetValue(OtherButtonTitleProp, value); }
        }
        public string LogoImagePath
        {
            get { return (string)GetValue(LogoImagePathProp); }
            set { SetValue(LogoImagePathProp, value); }
        }
        /// <summary>
        /// Selects what the action button reports: true sends EndBreakAndStart, false sends Skip.
        /// </summary>
        public bool IsCompleted = false;
        /// <summary>
        /// Width chosen in the constructor, kept so prepareWindow can lay the window out again at
        /// the same width after its content is finalised.
        /// </summary>
        double _width;

        public BreakNotificationWindow()
        {
            InitializeComponent();
            acceptClose();
            // Binding the window to itself lets the XAML bind straight to the properties declared
            // above.
            DataContext = this;

            string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Russian, French and German get 424 units and every other language gets 375; for
            // example culture "de-DE" yields "de" and the wider window.
            if (lang == "ru" || lang == "fr" || lang == "de")
                Width = _width = 424;
            else
                Width = _width = 375;
        }

        protected override void onLoad()
        {
            base.onLoad();
            // Stays hidden until prepareWindow has collapsed empty controls and positioned the
            // window.
            Visibility = Visibility.Hidden;

            // hide icon from taskbar
            System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(this);
            // Reads the existing extended style and ORs in WS_EX_NOACTIVATE, so the current bits
            // are kept; the handle is available because the window has loaded by now.
            Win32Api.WindowStyles exStyle = (Win32Api.WindowStyles)(int)Win32Api.GetWindowLong(wndHelper.Handle, Win32Api.SWL_Index.GWL_EXSTYLE);
            Win32Api.SetWindowLong(wndHelper.Handle, Win32Api.SWL_Index.GWL_EXSTYLE, new IntPtr((int)exStyle | (int)Win32Api.WindowStyles.WS_EX_NOACTIVATE));

            Utils.execInDispatcher(prepareWindow);
        }

        void prepareWindow()
        {
            generateNotifWindow();

            // Must follow generateNotifWindow, because the measured height depends on which
            // controls are still visible.
            updateWidthAndPosition(_width);

            Visibility = Visibility.Visible;
        }

        void updateWidthAndPosition(double width)
        {
            Rect workingArea = SystemParameters.WorkArea;
            // Aligns the window's right edge with the right edge of the work area.
            Left = workingArea.Right - width;

            UpdateLayout();
            // Measuring with unlimited height at the fixed width yields the height the content
            // needs.
            Measure(new Size(width, Double.PositiveInfinity));

            Size size = new Size(width, DesiredSize.Height);
            Arrange(new Rect(new Point(), size));
            // Puts the bottom edge 12 units above the work area's bottom; for example, bottom 1040
            // and ActualHeight 120 give Top 908.
            Top = workingArea.Bottom - ActualHeight - 12;
        }

        public void GenerateProgressLogoIcon(double progress)
        {
            // new Uri(string) throws on a relative path, so LogoImagePath must hold an absolute
            // path or URI before this is called.
            var decoder = new IconBitmapDecoder(new Uri(LogoImagePath),
                                                        BitmapCreateOptions.None,
                                                        BitmapCacheOption.Default);
            double dpi = Utils.getDpi(this, true);
            // Requests a frame 28 units wide scaled by the value from Utils.getDpi, then overlays
            // the progress value in red to produce progressIcon's image.
            ImageSource source = Utils.loadIconFrame(decoder, 28 * dpi);
            progressIcon.Source = Utils.prepareProgressImage(this, source, progress, 96, Brushes.Red);
        }

        void widthAnim_Completed(object sender, EventArgs e)
        {
            // Reports the dismissal as OtherButton before closing, so handlers still run while the
            // window is open.
            Clicked?.Invoke(ClickType.OtherButton);
            Close();
        }

        #region
        void generateNotifWindow()
        {
            // Collapsed rather than hidden, so empty controls take no space and add nothing to the
            // measured height.
            hideEmptyTextControl(txtNotifTitle, NotifTitle);
            hideEmptyTextControl(txtSubtitle, Subtitle);
            hideEmptyTextControl(txtInformativeText, InformativeText);
            hideEmptyTextControl(btnActionButtonTitle, ActionButtonTitle);
            hideEmptyTextControl(btnOtherButtonTitle, OtherButtonTitle);
        }

        void hideEmptyTextControl(UIElement el, string text)
        {
            el.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press anywhere on the window that reaches this handler counts as a click on
            // the toast itself.
            Clicked?.Invoke(ClickType.Toast);
        }

        void notifOtherButtonClicked(object sender, RoutedEventArgs e)
        {
            Clicked?.Invoke(ClickType.OtherButton);
        }

        void closeNotifClicked(object sender, RoutedEventArgs e)
        {
            // Reports the same ClickType as the other button, but unlike notifOtherButtonClicked
            // it then calls forceClose.
            Clicked?.Invoke(ClickType.OtherButton);

            forceClose();
        }

        void btnActionButtonTitle_ButtonPressed()
        {
            Clicked?.Invoke(IsCompleted ? ClickType.EndBreakAndStart : ClickType.Skip);
        }
    }
}
