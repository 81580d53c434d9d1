/*
 * This preferences panel turns the high-quality language checkbox's Checked and Unchecked events
 * into one OnUseHighQualityChanged notification. The notification carries true when the box is
 * checked and false when it is unchecked.
 */
namespace RecognizeText
{
    using System;
    using System.Windows;
    using ToolboxCommon;
    using ToolboxCommon.Controls;
    using RecognizeText.Properties;
    using System.Windows.Controls;

    public partial class PrefPanel : ToolPrefsPanel
    {
        /// <summary>
        /// Nothing happens if no handler is attached, because both invocations use a
        /// null-conditional call.
        /// </summary>
        public event Action<bool> OnUseHighQualityChanged;

        public PrefPanel()
        {
            InitializeComponent();
        }

        private void chkUseHighQualityLang_Checked(object sender, RoutedEventArgs e)
        {
            OnUseHighQualityChanged?.Invoke(true);
        }

        private void chkUseHighQualityLang_Unchecked(object sender, RoutedEventArgs e)
        {
            OnUseHighQualityChanged?.Invoke(false);
        }

    }
}
