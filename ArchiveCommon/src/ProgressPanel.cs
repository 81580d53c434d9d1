/*
 * Keeps a vertical list of SingleArchiveProcess rows with the newest on top, a text that shows
 * only while the list is empty, and a Clear all button under the list. Callers add live jobs with
 * AddItem and history with AddCompletedList, mark jobs finished through MoveToCompleted, and
 * remove rows one at a time or by archiver. Every change to the rows ends with updateEmpty, so the
 * empty text follows the row count. TotalProgress, IsAnyRunning and CancelAllRunningProcesses only
 * look at rows that have an archiver and are not yet complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TS = ToolboxCommon.Properties.Strings;

namespace ArchiveCommon
{
    /// <summary>
    /// The list of archive jobs, newest first: the running ones and the history. "Clear all"
    /// takes the finished ones away.
    /// </summary>
    public class ProgressPanel : UserControl
    {
        readonly StackPanel _items = new StackPanel();
        /// <summary>
        /// Sits in the same Grid cell as the scroll viewer, drawn over it, and stays collapsed
        /// until updateEmpty finds no rows.
        /// </summary>
        readonly TextBlock _emptyText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12), Visibility = Visibility.Collapsed };

        public event EventHandler OnClearAllButtonPressed;

        /// <summary>The text shown while the list is empty.</summary>
        public string DropPanelText
        {
            set => _emptyText.Text = value;
        }

        public ProgressPanel()
        {
            var clearAll = new Button { Content = TS.clearAll, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(8) };
            // Only complete rows are removed; running rows stay. The event is raised after the
            // removal, so a handler already sees the shortened list.
            clearAll.Click += (s, e) =>
            {
                // ToList takes a snapshot first, so Children is not changed while it is being
                // enumerated.
                foreach (var item in processes().Where(p => p.IsComplete).ToList())
                    _items.Children.Remove(item);
                updateEmpty();
                OnClearAllButtonPressed?.Invoke(this, EventArgs.Empty);
            };
            var root = new DockPanel { MinWidth = 320 };
            DockPanel.SetDock(clearAll, Dock.Bottom);
            root.Children.Add(clearAll);
            var list = new Grid();
            list.Children.Add(new ScrollViewer { Content = _items, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            list.Children.Add(_emptyText);
            root.Children.Add(list);
            Content = root;
        }

        /// <summary>
        /// Children of any other type are skipped here but are still counted by updateEmpty and
        /// ItemsCount.
        /// </summary>
        IEnumerable<SingleArchiveProcess> processes() => _items.Children.OfType<SingleArchiveProcess>();

        void updateEmpty() => _emptyText.Visibility = _items.Children.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>Shows the history, each entry's button going to <paramref name="onButtonClick"/>.</summary>
        public void AddCompletedList(List<CompletedItem> completed, Action<SingleArchiveProcess> onButtonClick)
        {
            foreach (CompletedItem item in completed)
            {
                var process = new SingleArchiveProcess(item);
                process.ButtonClicked += onButtonClick;
                // Each entry is inserted at the top, so the last entry of the list ends up first:
                // a history of A, B, C is shown as C, B, A.
                _items.Children.Insert(0, process);
            }
            updateEmpty();
        }

        public void AddItem(SingleArchiveProcess item)
        {
            _items.Children.Insert(0, item);
            updateEmpty();
        }

        public void RemoveItem(SevenZWrapper archiver)
        {
            // Every row bound to this archiver is removed, not only the first one found.
            foreach (var item in processes().Where(p => p.IsSameArchiver(archiver)).ToList())
                _items.Children.Remove(item);
            updateEmpty();
        }

        public void RemoveItem(SingleArchiveProcess item)
        {
            _items.Children.Remove(item);
            updateEmpty();
        }

        /// <summary>Shows the job as finished with the archiver's status.</summary>
        public void MoveToCompleted(SevenZWrapper archiver)
        {
            // No snapshot is needed here because markCompleted changes the row itself, not
            // Children. Rows that are already complete are skipped, so their shown status is not
            // replaced.
            foreach (var item in processes().Where(p => p.IsSameArchiver(archiver) && !p.IsComplete))
                item.markCompleted();
        }

        public int ItemsCount() => _items.Children.Count;

        /// <summary>The progress of the running jobs together, 0–1.</summary>
        public double TotalProgress()
        {
            var running = processes().Where(p => p.IsRunning).ToList();
            // Averages the percents of the running rows only and scales the result to 0–1: rows at
            // 40 and 80 give 0.6. With nothing running it returns 0.
            return running.Count == 0 ? 0 : running.Average(p => p.Progress) / 100.0;
        }

        public bool IsAnyRunning() => processes().Any(p => p.IsRunning);

        public void CancelAllRunningProcesses()
        {
            foreach (var item in processes().Where(p => p.IsRunning).ToList())
                item.Cancel();
        }
    }
}
