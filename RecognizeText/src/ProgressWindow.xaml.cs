/*
 * This window is owned by the main window and shows a progress bar and a header text while a
 * download or recognition is running. Callers push values either through UpdateProgress or through
 * the Percent and DownloadHeader dependency properties. Clicking cancel raises Cancelled and then
 * closes the window.
 */
namespace RecognizeText
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ToolboxCommon;
    using RecognizeText.Properties;

    public partial class ProgressWindow : AuxWindow
    {
        #region Dependency properties

        public static readonly DependencyProperty DownloadHeaderProperty =
            DependencyProperty.Register(nameof(DownloadHeader), typeof(string), typeof(ProgressWindow));

        public static readonly DependencyProperty PercentProperty =
            DependencyProperty.Register(nameof(Percent), typeof(int), typeof(ProgressWindow));

        #endregion // Dependency properties

        #region Properties

        public string DownloadHeader
        {
            get { return GetValue(DownloadHeaderProperty) as string; }
            set { SetValue(DownloadHeaderProperty, value); }
        }

        public int Percent
        {
            get { return (int)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        public event Action Cancelled;

        #endregion // Properties

        public ProgressWindow()
        {
            InitializeComponent();

            // Making the main window the owner keeps this window above it and ties its minimising
            // and closing to the owner.
            Owner = App.MainWnd;

            acceptClose();
        }

        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            // Subscribers run before Close, while the window is still open.
            Cancelled?.Invoke();

            Close();
        }

        /// <summary>
        /// Sets the properties and also writes txtHeader and progressBar directly, so both the
        /// bound values and the visible controls change.
        /// </summary>
        public void UpdateProgress(int progress, string header)
        {
            Percent = progress;
            DownloadHeader = header;
            txtHeader.Text = header;
            progressBar.Value = progress;
        }
    }
}
