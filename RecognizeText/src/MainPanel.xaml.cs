/*
 * Hosts the main panel and, whenever its drop handler runs, stops the drop canvas's drag
 * animation.
 */
namespace RecognizeText
{
    using System.Windows;
    using System.Windows.Controls;
    using ToolboxCommon;
    using ToolboxCommon.Controls;

    public partial class MainPanel : UserControl
    {
        public MainPanel()
        {
            InitializeComponent();
        }

        internal void dropAction(object sender, DragEventArgs e)
        {
            this.dropFileCanvas.stopDragAnimation();
        }
    }
}
