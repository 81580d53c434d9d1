using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;

namespace DownloadVideo
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this class has no behaviour of its own.
        /// </summary>
        public MainPanel()
        {
            InitializeComponent();
        }
    }
}
