using System;
using System.Windows;
using System.Windows.Controls;

namespace ToolboxCommon
{
    /// <summary>The drop area of a tool (smallest version; H2 owns this file): a button to pick items, dimmed while something is dragged over.</summary>
    public class DropFileCanvas : UserControl
    {
        public event Action ButtonClick;

        public DropFileCanvas()
        {
            var button = new Button { Content = Properties.Strings.dropFileHere, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            button.Click += (s, e) => ButtonClick?.Invoke();
            Content = button;
        }

        public void startDragAnimation() => Opacity = 0.6;

        public void stopDragAnimation() => Opacity = 1;
    }
}
