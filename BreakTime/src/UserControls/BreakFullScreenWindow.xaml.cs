/*
 * Shows a break screen on one monitor: a description, a countdown and up to two buttons, with
 * captions from dependency properties bound through DataContext = this. The monitor rectangle
 * given to the constructor is applied at SourceInitialized as a topmost window shown without
 * activation. Either button raises Clicked with its ClickType, then OnBreakFullScreenClosed, then
 * closes the window. On Loaded, the description and each button whose text is empty are collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.Windows.Threading;
using ToolboxCommon;

namespace BreakTime.UserControls;

public partial class BreakFullScreenWindow : Window
{
    /// <summary>
    /// The "" default means an unset property counts as empty in FillWindowDetails.
    /// </summary>
    public static readonly DependencyProperty InformativeTextProp = DependencyProperty.Register("InformativeText",
    typeof(string),
    typeof(BreakFullScreenWindow),
    new UIPropertyMetadata(""));

    public string InformativeText
    {
        get { return (string)GetValue(InformativeTextProp); }
        set { SetValue(InformativeTextProp, value); }
    }

    public static readonly DependencyProperty ActionButtonTitleProp = DependencyProperty.Register("ActionButtonTitle",
    typeof(string),
    typeof(BreakFullScreenWindow),
    new UIPropertyMetadata(""));

    public string ActionButtonTitle
    {
        get { return (string)GetValue(ActionButtonTitleProp); }
        set { SetValue(ActionButtonTitleProp, value); }
    }

    public static readonly DependencyProperty OtherButtonTitleProp = DependencyProperty.Register("OtherButtonTitle",
    typeof(string),
    typeof(BreakFullScreenWindow),
    new UIPropertyMetadata(""));

    public string OtherButtonTitle
    {
        get { return (string)GetValue(OtherButtonTitleProp); }
        set { SetValue(OtherButtonTitleProp, value); }
    }

    public event Action OnBreakFullScreenClosed;

    public event Action<ClickType> Clicked;

    private int monitorXPos;
    private int monitorYPos;
    private int monitorWidth;
    private int monitorHeight;

    public BreakFullScreenWindow(int monitorWidth, int monitorHeight, int monitorXPos, int monitorYPos)
    {
        InitializeComponent();
        DataContext = this;
        // This text is shown only if InformativeText is non-empty, because FillWindowDetails
        // collapses the block otherwise.
        txtBreakDesc.Text = Pluralize.Format("takeBreakDesc", (int)App.Prefs.BreakDuration);
        this.monitorXPos = monitorXPos;
        this.monitorYPos = monitorYPos;
        this.monitorWidth = monitorWidth;
        this.monitorHeight = monitorHeight;

        // in case of test notifications are being viewed, duration will be changed by ui
        // The durations are minutes; the countdown takes seconds.
        UpdateCountdown((App.Prefs.TestBreakDuration == 0 ? (int) App.Prefs.BreakDuration : App.Prefs.TestBreakDuration) * 60);
        // Collapsing waits for Loaded, so captions set after construction are taken into account.
        Loaded += BreakFullScreenWindow_Loaded;
    }

    private void BreakFullScreenWindow_Loaded(object sender, RoutedEventArgs e)
    {
        FillWindowDetails();
    }


    private void btnOtherButtonTitle_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Subscribers get the button type before the close event, and both run before Close.
        Clicked?.Invoke(ClickType.OtherButton);
        OnBreakFullScreenClosed?.Invoke();
        Close();
    }

    private void btnActionButtonTitle_ButtonPressed()
    {
        Clicked?.Invoke(ClickType.ActionButton);
        OnBreakFullScreenClosed?.Invoke();
        Close();
    }

    public void FillWindowDetails()
    {
        if (String.IsNullOrEmpty(InformativeText))
        {
            txtBreakDesc.Visibility = Visibility.Collapsed;
        }

        if (String.IsNullOrEmpty(ActionButtonTitle))
        {
            btnActionButtonTitle.Visibility = Visibility.Collapsed;
        }

        if (String.IsNullOrEmpty(OtherButtonTitle))
        {
            btnOtherButtonTitle.Visibility = Visibility.Collapsed;
        }
    }

    public void UpdateCountdown(int secondsLeft)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(secondsLeft);
        // Only minutes and seconds of the span are shown: 300 gives "05:00", but 3725 seconds
        // gives "02:05" because the hour is dropped.
        countdown.Text = timeSpan.ToString(@"mm\:ss");
    }

    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        // The handle exists by SourceInitialized, so the window can be placed before it is shown;
        // the rectangle is passed to SetWindowPos unchanged.
        IntPtr handle = (PresentationSource.FromVisual(this) as HwndSource).Handle;
        Win32Api.SetWindowPos(handle, Win32Api.HWND_TOPMOST, monitorXPos, monitorYPos, monitorWidth, monitorHeight, Win32Api.SetWindowPosFlags.SWP_NOACTIVATE | Win32Api.SetWindowPosFlags.SWP_SHOWWINDOW);
        UpdateLayout();
        dpiDecorator?.TransformLayout();
    }
}
