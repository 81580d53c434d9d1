/*
 * Preferences panel that prepares saveComboPanel's combo box when that element exists.
 */
using System.Windows;
using System.Xml.Serialization;
using ToolboxCommon;

namespace Unarchive
{
    public partial class PrefPanel : ToolPrefsPanel
    {
        public PrefPanel()
        {
            InitializeComponent();
            saveComboPanel?.prepareComboBox();
        }
    }
}
