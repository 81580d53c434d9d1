using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>One panel of a tool's main window, with the top-panel button that opens it.</summary>
    public class ToolPanel
    {
        public int ID { get; internal set; }
        public UIElement Panel { get; internal set; }
        public object Image { get; internal set; }
        public object ImagePressed { get; internal set; }
        public string Tooltip { get; internal set; }
        public bool ButtonEnabled { get; internal set; } = true;
    }

    /// <summary>The panels a tool's main window switches between, in the order they were added.</summary>
    public partial class ToolPanelCollection : IEnumerable<ToolPanel>
    {
        readonly List<ToolPanel> _panels = new List<ToolPanel>();

        internal event Action<ToolPanel> Added;

        public int Count => _panels.Count;

        public ToolPanel this[int index] => _panels[index];

        public void add(PanelTypes id, UIElement panel) => add(id, panel, null, null, null);

        public void add(PanelTypes id, UIElement panel, string tooltip) => add(id, panel, null, null, tooltip);

        public void add(PanelTypes id, UIElement panel, object image, object imagePressed) => add(id, panel, image, imagePressed, null);

        public void add(PanelTypes id, UIElement panel, object image, object imagePressed, string tooltip)
        {
            var entry = new ToolPanel { ID = (int)id, Panel = panel, Image = image, ImagePressed = imagePressed, Tooltip = tooltip };
            _panels.Add(entry);
            Added?.Invoke(entry);
        }

        public void setPanelMaxHeight(UIElement panel, int maxHeight)
        {
            if (panel is FrameworkElement element)
                element.MaxHeight = maxHeight;
        }

        public void setPanelMaxWidth(UIElement panel, int maxWidth)
        {
            if (panel is FrameworkElement element)
                element.MaxWidth = maxWidth;
        }

        public int indexOf(int id) => _panels.FindIndex(p => p.ID == id);

        public IEnumerator<ToolPanel> GetEnumerator() => _panels.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The ids of the panels a main window switches from and to.</summary>
    public class PanelSwitchArgs : EventArgs
    {
        public int Previous { get; }
        public int Next { get; }

        public PanelSwitchArgs(int previous, int next)
        {
            Previous = previous;
            Next = next;
        }
    }
}
