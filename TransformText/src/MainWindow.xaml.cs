/*
 * Main window that hosts three panels: Transform, About and Preferences. The Transform panel can
 * be resized, has a minimum of 450 by 556, and keeps its size in Prefs.WindowSize. That size is
 * saved whenever the window leaves the panel or closes, and restored when the panel is shown
 * again. The other panels use a fixed 300 by 400 window, and About fits its height to its content.
 * While PasteTextAutomatically is on, a clipboard monitor copies clipboard text into the Transform
 * panel. The monitor starts once the window handle exists and follows later changes to that
 * preference.
 */
using ToolboxCommon;
using System;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using ToolboxCommon.License;
using LicenseManager = ToolboxCommon.License.LicenseManager;

namespace TransformText
{
	public partial class MainWindow : ToolMainWindow
    {
        private const double DEFAULT_WINDOW_HEIGHT = 400.0;
        private const double DEFAULT_WINDOW_WIDTH = 300.0;
        private const double DEFAULT_TRANSFORM_WIDTH = 450.0;
        private const double DEFAULT_TRANSFORM_HEIGHT = 556.0;
        /// <summary>
        /// Set on deactivation so that OnActivated can tell a reactivation apart from the first
        /// activation.
        /// </summary>
        private bool _wasDeactivated = false;
        internal HwndSource? HSource { get; private set; }

        private ClipboardMonitor _clipboardMonitor = new();
        
        private TransformPanel _transformPanel = new();
        private PrefPanel _prefPanel = new();

        public MainWindow(PanelTypes type) : base(type)
		{
            this.InitializeComponent();
            // Only switches the monitor on or off. Its ClipboardChanged handler is attached once,
            // in OnSourceInitialized.
            App.Prefs.PasteAutomaticallyChanged += updateClipboardMonitorState;
        }

        private void onClipboardChanged(string clipBrdText) =>
            _transformPanel.setText(clipBrdText);

        protected override void preparePanels(ToolPanelCollection panels)
        {
            // Transform is added first, which is why index 0 gets the Transform sizing elsewhere
            // in this class.
            panels.add(PanelTypes.Transform, _transformPanel, Properties.Strings.transfromTip);

			panels.add(ToolboxCommon.PanelTypes.About, new ToolboxCommon.AboutPanel());
			panels.add(ToolboxCommon.PanelTypes.Preferences, _prefPanel);

            if (!LicenseManager.License.IsValid())
                switchTopPanel(false);
        }

        private void updateClipboardMonitorState()
        {
            if (App.Prefs.PasteTextAutomatically)
                _clipboardMonitor.start();
            else
                _clipboardMonitor.stop();
        }

		protected override bool beforeSwitchAnimation(int prevIdx, int nextIdx)
		{
            SizeToContent = SizeToContent.Manual;
            var prevPanelType = (PanelTypes)getPanelIdByIndex(prevIdx);
            var nextPanelType = (PanelTypes)getPanelIdByIndex(nextIdx);

            // The size is stored before leaving Transform, so coming back restores the size the
            // user left.
            if (prevPanelType == PanelTypes.Transform)
                SaveWindowSize();

            if (nextIdx == 0)
            {
                ResizeMode = ResizeMode.CanResize;
                MinWidth = DEFAULT_TRANSFORM_WIDTH;
                MinHeight = DEFAULT_TRANSFORM_HEIGHT;
                Width = App.Prefs.WindowSize.Width;
                Height = App.Prefs.WindowSize.Height;
            }
            else
                returnToDefaultWindow();

            // The panel index is updated and the completion step runs here directly, with no wait
            // for an animation, before false is returned.
            _currentPanel = nextIdx;
            heightAnimationCompleted();
            return false;
        }

		private void TxtTextToTransform_TextChangedAfterSwitching(object sender, TextChangedEventArgs e)
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Transform", App.Prefs.TransformAction.ToString() },
                { "TrialExpired", LicenseManager.License.IsTrialExpired() } });

            _transformPanel.txtTextToTransform.TextChanged -= TxtTextToTransform_TextChangedAfterSwitching;
        }

        private void returnToDefaultWindow(PanelTypes panelType = PanelTypes.Transform)
        {
            SizeToContent = SizeToContent.Manual;
            // Clears the Transform minimums, which would otherwise stop the window from shrinking
            // to 300 by 400.
            MinWidth = MinHeight = 0;
            if (panelType != PanelTypes.About)
            {
                Height = DEFAULT_WINDOW_HEIGHT;
                Width = DEFAULT_WINDOW_WIDTH;
            }
            else
            {
                Width = DEFAULT_WINDOW_WIDTH;
                // About keeps the fixed width but takes its height from its content.
                SizeToContent = SizeToContent.Height;
            }
            ResizeMode = ResizeMode.CanMinimize;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (WindowState == WindowState.Maximized)
            {
                // A maximized window is put straight back to Normal, so it can never stay
                // maximized.
                WindowState = WindowState.Normal;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Only the Transform panel's size is saved. Saving on another panel would store the
            // fixed default size as the Transform size.
            if (getActivePanel().ID == (int)PanelTypes.Transform)
                SaveWindowSize();
            _clipboardMonitor.stop();
        }

        protected override void makeSizeToContentAfterSwitch(int panelIndex)
        {
            var panelType = (PanelTypes)getPanelIdByIndex(panelIndex);
            // Transform is skipped so that its manual, restored size is not replaced by content
            // sizing.
            if(panelType != PanelTypes.Transform)
                base.makeSizeToContentAfterSwitch(panelIndex);
        }

		protected override void heightAnimationCompleted()
		{
			base.heightAnimationCompleted();

            var panelType = (PanelTypes)getPanelIdByIndex(_currentPanel);

            if (panelType == PanelTypes.Transform)
            {
                SizeToContent = SizeToContent.Manual;
                ResizeMode = ResizeMode.CanResize;
                MinWidth = DEFAULT_TRANSFORM_WIDTH;
                MinHeight = DEFAULT_TRANSFORM_HEIGHT;

                // NaN means Auto in WPF, so the panel stretches with the window instead of keeping
                // a fixed size.
                _transformPanel.Width = _transformPanel.Height = double.NaN;
                Width = App.Prefs.WindowSize.Width;
                Height = App.Prefs.WindowSize.Height;
            }
            else
                returnToDefaultWindow(panelType);
		}

        private void SaveWindowSize()
        {
            App.Prefs.WindowSize = new Size(ActualWidth, ActualHeight);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            var panelType = (PanelTypes)getPanelIdByIndex(_currentPanel);
            if (panelType == PanelTypes.Transform)
            {
                // -1 is passed as the previous index so that a window starting on Transform gets
                // the same sizing as a switch into it.
                beforeSwitchAnimation(-1, _currentPanel);
                heightAnimationCompleted();
                SizeToContent = SizeToContent.Manual;
                ResizeMode = ResizeMode.CanResize;
            }
        }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			HSource = PresentationSource.FromVisual(this) as HwndSource;
			// Attached once, before the first start, so clipboard text reaches the Transform panel
			// once monitoring begins.
			_clipboardMonitor.ClipboardChanged += onClipboardChanged;
			updateClipboardMonitorState();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Only a return to the window on panel 0 arms the one-time log. The handler removes
			// itself after logging, and deactivation removes it too, so it is never attached
			// twice.
			if (_wasDeactivated && _currentPanel == 0) 
				_transformPanel.txtTextToTransform.TextChanged += onTextChangedAfterReactivation;
			_wasDeactivated = false;
		}

		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
            _transformPanel.txtTextToTransform.TextChanged -= onTextChangedAfterReactivation;
			_wasDeactivated = true;
		}

		private void onTextChangedAfterReactivation(object sender, TextChangedEventArgs e)
		{
			CEP.log(CEP.ACTION_START, new CEPDictionary { { "Transform", App.Prefs.TransformAction.ToString() },
				{ "TrialExpired", LicenseManager.License.IsTrialExpired() } });

			_transformPanel.txtTextToTransform.TextChanged -= onTextChangedAfterReactivation;
		}
	}
}
