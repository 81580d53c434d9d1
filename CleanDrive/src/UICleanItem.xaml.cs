/*
 * A checkbox row for one cleaner, showing its title, the size it found (or a throbber while
 * counting), an optional shield and a clickable value block. The cleaner's events drive the Size
 * property, whose setter hands the control updates to updateSize; a Size of -1 marks a calculation
 * in progress. Checking an item that needs elevation relaunches the program elevated and shuts
 * this instance down. Each check change is passed to any CheckedChanged subscriber, and clicking
 * the value raises StorageSizeClicked with this item's cleaner.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CleanDriveCommon;
using ToolboxCommon;

namespace CleanDrive
{
    public partial class UICleanItem
    {
        /// <summary>
        /// True when the item was built with a shield; checking such an item, or clicking its
        /// shield, starts an elevated relaunch.
        /// </summary>
        private bool _needElevation;

        private long _size;
        public CleanerBase _cleaner;
        private Brush CleanItemBrush;
        /// <summary>
        /// Static, so every item shares one light gray brush for the mark of a disabled checked
        /// box.
        /// </summary>
        static Brush _disabledMarkBrush = new SolidColorBrush(Color.FromRgb(221, 221, 221));

        public UICleanItem()
        {
            InitializeComponent();
        }

        internal event Action<CleanItemsType> CheckedChanged;

        internal event Action<CleanerBase, UICleanItem> StorageSizeClicked;
        internal UICleanItem(string title, string tip, CleanerBase cleaner, Brush brush,
            Brush hoverBrush, bool showShield, int tabIndex, bool checkVisibility = false)
            : this()
        {
            ToolTip = tip;
            CleanItemBrush = brush;
            if (checkVisibility)
                Visibility = Visibility.Hidden;

            _checkBox.Content = title;
            _checkBox.TabIndex = tabIndex;
            UIKit.SetCheckedBackground(_checkBox, brush);
            UIKit.SetCheckedHoverBackground(_checkBox, hoverBrush);
            UIKit.SetCheckedPressedBackground(_checkBox, brush);
            UIKit.SetCheckedDisbledBackground(_checkBox, brush);
            UIKit.SetCheckedBorder(_checkBox, brush);
            UIKit.SetCheckSize(_checkBox, 16);
            UIKit.SetCheckedDisbledMark(_checkBox, _disabledMarkBrush);

            _shieldImage.Visibility = showShield ? Visibility.Visible : Visibility.Collapsed;
            _needElevation = showShield;
            _cleaner = cleaner;
            cleaner.CalculationFinished += updateValue;
            cleaner.CalculationStarted += onCalculationStarted;
            cleaner.CleanProgress += updateValue;
            cleaner.CleanFinished += onFinished;
        }

        private void onValueBlockClicked(object sender, RoutedEventArgs e)
        {
            if (StorageSizeClicked != null)
                StorageSizeClicked(_cleaner, this);
        }

        private void onCheckBoxKeyDown(object sender, KeyEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (e.Key == Key.Enter || e.Key == Key.Space)
                cb.IsChecked = !(cb.IsChecked);
        }


        private void onShieldImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            executeElevated();
        }

        private void executeElevated()
        {
            // The flag is read from the item that UICleanLogic registers for this cleaner's type,
            // not necessarily from this instance.
            if (UICleanLogic.getInfo(_cleaner.ItemType).UIItem._needElevation)
            {
                Point position = new Point(App.MainWnd.Left, App.MainWnd.Top);
                Process p = null;
                try
                {
                    // The elevated copy receives ELEVATE_PARAM, this process's id, POSITION_PARAM
                    // and the window's top-left corner as a string.
                    p = Utils.executeProcessElevated(Assembly.GetEntryAssembly().Location, new[] { App.ELEVATE_PARAM,
                    Process.GetCurrentProcess().Id.ToString(), App.POSITION_PARAM, position.ToString() });
                }
                catch (Exception ex)
                {
                    Logging.PTLog("Can't start elevated process {0}", ex);
                }
                // A successful start ends this instance. A failed start, whether it threw and was
                // logged or returned null, unchecks the box instead.
                if (p != null)
                {
                    Application.Current.Shutdown();
                }
                else
                    _checkBox.IsChecked = false;
            }
        }

        internal bool NeedElevation
        {
            get
            {
                return _needElevation;
            }
        }

        private void onCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (UICleanLogic.getInfo(_cleaner.ItemType).UIItem.NeedElevation && IsChecked)
            {
                executeElevated();
            }
            // Raised after any elevation attempt, even when a shutdown has already been requested.
            if (CheckedChanged != null)
            {
                CheckedChanged(_cleaner.ItemType);
            }
        }

        internal void updateControlsOnZeroSize ()
        {
            // Sizes under ten times SizeNomination.MB_NUMERIC count as empty. An item needing
            // elevation shows "---" and keeps its checkbox enabled, so checking it can still start
            // the relaunch. Other items show the empty text and have their checkbox disabled.
            if (Size < 10 * SizeNomination.MB_NUMERIC)
            {
                if (_needElevation)
                    _valueBlock.Content = "---";
                else
                    _valueBlock.Content = Properties.Strings.gbEmpty;
                _valueBlock.IsEnabled = false;
                setBlackDisabledForeground (false);
                _checkBox.IsEnabled = _needElevation;
                _checkBox.IsChecked = false;
            }
        }

        private void onCalculationStarted()
        {
            // The value -1 makes updateSize hide the value and show the throbber until a real size
            // arrives.
            Size = -1;
        }


        private void updateValue()
        {
            Size = _cleaner.Size;
        }

        private void onFinished()
        {
            // Only a finished clean stores the current time as LastCleanDate in the shared
            // preferences.
            App.CommonPrefs.LastCleanDate = DateTime.Now;
            updateValue();
        }

        public void SetPartialCheckbox()
        {
            UIKit.SetHoverBorder(_checkBox, CleanItemBrush);
            UIKit.SetCheckedBorder(_checkBox, CleanItemBrush);
        }

        internal bool IsChecked
        {
            get { return _checkBox.IsChecked.GetValueOrDefault(); }
            set { _checkBox.IsChecked = value; }
        }

        internal void setBlackDisabledForeground(bool isBlack)
        {
            if (isBlack)
                UIKit.SetDisabledForeground(_checkBox, Brushes.Black);
            else
                UIKit.SetDisabledForeground(_checkBox, Brushes.Gray);
        }

        internal bool CheckEnabled
        {
            get { return _checkBox.IsEnabled; }
            set { _checkBox.IsEnabled = value; }
        }

        internal bool ValueBlockEnabled
        {
            get
            {
                return _valueBlock.IsEnabled;
            }
            set
            {
                _valueBlock.IsEnabled = value;
            }
        }

        internal string ValueText
        {
            get
            {
                return _valueBlock.Content.ToString();
            }
            set
            {
                _valueBlock.Content = value;
                // Setting the text also re-checks the item when the saved preference list includes
                // its type.
                if (App.Prefs.Items.Contains(_cleaner.ItemType))
                {
                    _checkBox.IsChecked = true;
                }
            }
        }

        internal long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                // The value is stored at once, but the controls change only when
                // Utils.execInDispatcher runs updateSize.
                Utils.execInDispatcher(updateSize);
            }
        }

        private void updateSize()
        {
            if (_size < 0)
            {
                _valueBlock.Visibility = Visibility.Hidden;
                _throbber.Visibility = Visibility.Visible;
            }
            else
            {
                _throbber.Visibility = Visibility.Hidden;
                _valueBlock.Visibility = Visibility.Visible;
                _valueBlock.Content = UICleanLogic.getTextForSize(_size);
                // Any non-negative size re-enables the checkbox and value block, undoing an
                // earlier DisableHighlightButton or updateControlsOnZeroSize.
                _checkBox.IsEnabled = true;
                _valueBlock.IsEnabled = true;
            }
        }

        public void DisableHighlightButton()
        {
            _valueBlock.IsEnabled = false;
            _checkBox.IsEnabled = false;
            _checkBox.IsChecked = false;
        }

        internal Visibility CheckboxVisibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                // Sets the visibility of the whole item, not only of its checkbox.
                Visibility = value;
            }
        }
    }
}
