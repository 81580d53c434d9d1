using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    /// <summary>
    /// A list of dropped items: a header with Add and Clear all, the items in a scrolling panel that
    /// can be reordered by drag, and an action button under them. The owner fills
    /// <see cref="FilesPanel"/>; the items' mouse and drag events are handed on, and a drop of a
    /// dragged item ("UIElement" data) raises <see cref="DropUIElement"/> with the item it fell on.
    /// </summary>
    public class DropList : UserControl
    {
        public static readonly DependencyProperty ActionButtonTextProperty = DependencyProperty.Register("ActionButtonText", typeof(string), typeof(DropList), new PropertyMetadata("OK"));

        readonly FilesStackPanel _filesPanel;

        /// <summary>The items' panel; the list shows as soon as it holds an item.</summary>
        class FilesStackPanel : StackPanel
        {
            internal Action ItemAdded;

            protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
            {
                base.OnVisualChildrenChanged(visualAdded, visualRemoved);
                if (visualAdded != null)
                    ItemAdded?.Invoke();
            }
        }

        public event Action<MouseEventArgs> SPPreviewMouseLeftButtonDown;
        public event Action<MouseEventArgs> SPPreviewMouseLeftButtonUp;
        public event Action<MouseEventArgs> SpPreviewMouse;
        public event Action<DragEventArgs> SPDragEnter;
        public event Action<UIElement> DropUIElement;
        public event Action ActionButtonClicked;
        public event Action AddNewItemClicked;
        public event Action ClearAllClicked;

        public Panel FilesPanel => _filesPanel;
        public UIElement LaunchGrid { get; }
        public ScrollViewer ScrollViewMain { get; }

        public string ActionButtonText
        {
            get => (string)GetValue(ActionButtonTextProperty);
            set => SetValue(ActionButtonTextProperty, value);
        }

        public DropList()
        {
            _filesPanel = new FilesStackPanel { AllowDrop = true, Background = Brushes.Transparent };
            _filesPanel.PreviewMouseLeftButtonDown += (s, e) => SPPreviewMouseLeftButtonDown?.Invoke(e);
            _filesPanel.PreviewMouseLeftButtonUp += (s, e) => SPPreviewMouseLeftButtonUp?.Invoke(e);
            _filesPanel.PreviewMouseMove += (s, e) => SpPreviewMouse?.Invoke(e);
            _filesPanel.DragEnter += (s, e) => SPDragEnter?.Invoke(e);
            _filesPanel.DragOver += (s, e) => SPDragEnter?.Invoke(e);
            _filesPanel.Drop += onDrop;

            var add = new Button { Content = "+", ToolTip = TS.open, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(2) };
            add.Click += (s, e) => AddNewItemClicked?.Invoke();
            var clear = new Button { Content = TS.clearAll, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(2) };
            clear.Click += (s, e) => clearAll();
            var header = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            header.Children.Add(add);
            header.Children.Add(clear);
            DockPanel.SetDock(header, Dock.Top);

            var action = new Button { Padding = new Thickness(16, 4, 16, 4), Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Center };
            action.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding(nameof(ActionButtonText)) { Source = this });
            action.Click += (s, e) => ActionButtonClicked?.Invoke();
            DockPanel.SetDock(action, Dock.Bottom);

            ScrollViewMain = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _filesPanel };
            var grid = new DockPanel { Background = Brushes.White };
            grid.Children.Add(header);
            grid.Children.Add(action);
            grid.Children.Add(ScrollViewMain);
            LaunchGrid = grid;
            Content = grid;
            _filesPanel.ItemAdded = () => LaunchGrid.Visibility = Visibility.Visible;
        }

        /// <summary>Empties the list and hides it, then tells the owner.</summary>
        void clearAll()
        {
            _filesPanel.Children.Clear();
            LaunchGrid.Visibility = Visibility.Collapsed;
            ClearAllClicked?.Invoke();
        }

        void onDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("UIElement"))
                return;
            e.Handled = true;
            DropUIElement?.Invoke(itemOf(e.OriginalSource as DependencyObject));
        }

        /// <summary>The list's item that holds the element (the item itself, or one of its parts); null outside the items.</summary>
        UIElement itemOf(DependencyObject element)
        {
            while (element != null && !(element is UIElement item && _filesPanel.Children.Contains(item)))
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as UIElement;
        }

        /// <summary>The files the user picks, or null when the dialog is cancelled.</summary>
        public string[] OpenFiles()
        {
            var dialog = new OpenFileDialog { Multiselect = true, CheckFileExists = true };
            return dialog.ShowDialog(Window.GetWindow(this)) == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// Moves the item (or the item a part of it belongs to) to the position it takes in the list
        /// as it was before the move; -1 or past the end puts it last.
        /// </summary>
        public void Sort(UIElement source, int targetIndex)
        {
            source = itemOf(source);
            int sourceIndex = source == null ? -1 : _filesPanel.Children.IndexOf(source);
            if (sourceIndex < 0)
                return;
            if (targetIndex < 0 || targetIndex > _filesPanel.Children.Count)
                targetIndex = _filesPanel.Children.Count;
            if (sourceIndex < targetIndex)
                targetIndex--;
            _filesPanel.Children.RemoveAt(sourceIndex);
            _filesPanel.Children.Insert(targetIndex, source);
        }
    }
}
