using System.Windows.Controls;

namespace TransformText
{
    /// <summary>The preferences: whether text copied elsewhere is pasted in automatically.</summary>
    public partial class PrefPanel : UserControl
    {
        public PrefPanel()
        {
            InitializeComponent();
        }
    }
}
