/*
 * Shows one archive job as a row and follows it from start to end. The archiver constructor starts
 * in the running look, with an indeterminate bar and a Cancel button, and subscribes to the
 * archiver's ProgressChanged and Finished events. The CompletedItem constructor has no archiver
 * and goes straight to complete. complete is the single place that switches a row to its finished
 * look and sets IsComplete, which ProgressPanel reads to decide what Clear all removes and which
 * rows count as running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AS = ArchiveCommon.Properties.Strings;
using TS = ToolboxCommon.Properties.Strings;

namespace ArchiveCommon
{
    /// <summary>
    /// One job in the progress list: its name, a progress bar and its percent while it runs, then
    /// its end; the button cancels it while it runs and shows the result once it is done.
    /// </summary>
    public class SingleArchiveProcess : UserControl
    {
        readonly SevenZWrapper _archiver;
        readonly StringsKeeper _strings;
        readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 2, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis };
        readonly ProgressBar _bar = new ProgressBar { Height = 6, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 2, 0, 0), IsIndeterminate = true };
        readonly Button _button = new Button { Padding = new Thickness(8, 1, 8, 1), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        readonly string _name;

        /// <summary>The button was pressed: cancel (running) or show the result (done).</summary>
        public event Action<SingleArchiveProcess> ButtonClicked;

        public bool IsComplete { get; private set; }

        public string TargetFullPath { get; private set; }

        /// <summary>Percent done, 0–100.</summary>
        public int Progress { get; private set; }

        /// <summary>
        /// History rows have no archiver, so they are never running and Cancel does nothing for
        /// them.
        /// </summary>
        public bool IsRunning => !IsComplete && _archiver != null;

        public SingleArchiveProcess(SevenZWrapper archiver, string name, StringsKeeper strings)
        {
            _archiver = archiver;
            _strings = strings;
            _name = name;
            TargetFullPath = archiver.TargetPath;
            build();
            setRunning();
            // The first report switches the bar from indeterminate to a value. Progress keeps the
            // same percent for ProgressPanel.TotalProgress.
            archiver.ProgressChanged += p =>
            {
                Progress = p.progress;
                _bar.IsIndeterminate = false;
                _bar.Value = p.progress;
                _status.Text = string.Format(_strings.getByEnum(CommonStrings.ItemCompressingPercent), p.progress);
            };
            archiver.Finished += e => complete(e.getStatusText(archiver.TargetPath, _strings));
        }

        /// <summary>A job of an earlier run, from the history.</summary>
        public SingleArchiveProcess(CompletedItem item)
        {
            _name = item.name;
            build();
            TargetFullPath = item.fullResultPath;
            complete(item.statusString);
        }

        void build()
        {
            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = _name, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis });
            text.Children.Add(_bar);
            text.Children.Add(_status);
            var row = new DockPanel { Margin = new Thickness(8, 4, 8, 4) };
            DockPanel.SetDock(_button, Dock.Right);
            row.Children.Add(_button);
            row.Children.Add(text);
            Content = row;
            // Both constructors call build, so this one handler serves live and history rows
            // alike. The row only reports the click; it neither cancels nor opens anything itself.
            _button.Click += (s, e) => ButtonClicked?.Invoke(this);
        }

        void setRunning()
        {
            _button.Content = AS.cancel;
            _status.Text = string.Format(_strings.getByEnum(CommonStrings.ItemCompressingPercent), 0);
        }

        /// <summary>Shows the job as ended with its archiver's status.</summary>
        internal void markCompleted() => complete(new SevenZWrapper.FinishedEventArgs(_archiver.GetFinishStatus(), 0).getStatusText(_archiver.TargetPath, _strings));

        /// <summary>
        /// Sets Progress to 100 whatever the last report was, and reads the target path from the
        /// archiver again when there is one. The result button is shown only if
        /// SevenZWrapper.Exists finds the target, so a missing target gets no button.
        /// </summary>
        void complete(string statusText)
        {
            IsComplete = true;
            Progress = 100;
            if (_archiver != null)
                TargetFullPath = _archiver.TargetPath;
            _bar.Visibility = Visibility.Collapsed;
            _status.Text = statusText;
            _button.Content = TS.showItemExplorer;
            _button.Visibility = SevenZWrapper.Exists(TargetFullPath) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Cancel() => _archiver?.Cancel();

        /// <summary>
        /// Compares by reference. History rows, which have no archiver, never match, not even a
        /// null argument.
        /// </summary>
        public bool IsSameArchiver(SevenZWrapper archiver) => _archiver != null && ReferenceEquals(_archiver, archiver);

        /// <summary>The history without this job's entry.</summary>
        public List<CompletedItem> deleteFromCompleted(List<CompletedItem> completed)
        {
            // A history entry matches only when both its name and its result path agree; a live
            // job uses its archiver's SourceName as the name. All matching entries are removed
            // from the given list in place, and that same list is returned.
            completed.RemoveAll(c => c.name == (_archiver?.SourceName ?? _name) && c.fullResultPath == TargetFullPath);
            return completed;
        }
    }
}
