/*
 * Finds Explorer's desktop list view by window class lookups and shows or hides it with
 * ShowWindow. Setting iconsVisible hands the new state to updateState, which keeps a one-second
 * DispatcherTimer running only while the icons are held hidden. Each tick, check compares the
 * found view's handle and visibility with the last recorded ones and raises one of the two events
 * on a difference.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace StateCommon
{
    public class IconsVisibilityEventArgs : EventArgs
    {
        public bool iconsVisible { get; }

        public IconsVisibilityEventArgs(bool visible) => iconsVisible = visible;
    }

    /// <summary>
    /// Hides and shows the desktop icons (Explorer's desktop list view). While they are hidden it
    /// watches them: a change made elsewhere raises <see cref="IconsVisibilityChanged"/>, and a
    /// new desktop (Explorer restarted) showing them raises <see cref="IconsAppeared"/>.
    /// </summary>
    public class HideDesktopController
    {
        public event EventHandler<IconsVisibilityEventArgs> IconsAppeared;
        public event EventHandler<IconsVisibilityEventArgs> IconsVisibilityChanged;

        DispatcherTimer _watch;
        IntPtr _listView;
        /// <summary>
        /// Starts true, so a new controller treats the icons as shown and runs no watch until told
        /// otherwise.
        /// </summary>
        bool _knownVisible = true;

        public bool watchInProgress => _watch != null;

        public bool iconsVisible
        {
            get
            {
                IntPtr view = findDesktopListView();
                // No view found counts as visible, so callers see icons as shown when no desktop
                // exists.
                return view == IntPtr.Zero || IsWindowVisible(view);
            }
            set
            {
                IntPtr view = findDesktopListView();
                if (view != IntPtr.Zero)
                    ShowWindow(view, value ? SW_SHOW : SW_HIDE);
                // Runs even when no view was found, so the watch still starts or stops with the
                // requested state.
                updateState(value);
            }
        }

        /// <summary>Takes the icons' state as known: hidden ones are watched, visible ones no longer.</summary>
        public void updateState(bool visible)
        {
            _knownVisible = visible;
            // Records the current handle so check can tell a new desktop, with a different handle,
            // from the same one.
            _listView = findDesktopListView();
            if (visible)
            {
                _watch?.Stop();
                _watch = null;
            }
            else if (_watch == null)
            {
                _watch = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                _watch.Tick += (s, e) => check();
                _watch.Start();
            }
        }

        void check()
        {
            IntPtr view = findDesktopListView();
            // With no desktop present, for example while Explorer restarts, the tick is skipped
            // and the old handle kept.
            if (view == IntPtr.Zero)
                return;
            bool visible = IsWindowVisible(view);
            // A new visible handle takes precedence: if the handle changes from one view to
            // another that shows icons, IconsAppeared fires rather than IconsVisibilityChanged.
            if (view != _listView && visible)
                IconsAppeared?.Invoke(this, new IconsVisibilityEventArgs(true));
            else if (visible != _knownVisible)
                IconsVisibilityChanged?.Invoke(this, new IconsVisibilityEventArgs(visible));
            _listView = view;
        }

        /// <summary>The desktop's icon view: under Progman, or under the WorkerW that holds it while the wallpaper changes.</summary>
        static IntPtr findDesktopListView()
        {
            IntPtr defView = FindWindowEx(FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            // Walks the top-level WorkerW windows in order, passing the previous one as
            // childAfter, until one holds SHELLDLL_DefView or none remain.
            for (IntPtr worker = IntPtr.Zero; defView == IntPtr.Zero;)
            {
                worker = FindWindowEx(IntPtr.Zero, worker, "WorkerW", null);
                if (worker == IntPtr.Zero)
                    return IntPtr.Zero;
                defView = FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            }
            return FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
        }

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
