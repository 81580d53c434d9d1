/*
 * Keeps one static entry per CleanItemsType member, each pairing a cleaner, its UI item and its
 * colour, and drives scans and cleans across all of them. The static constructor builds the
 * entries from attributes on the enum fields. calculateSize and startClean set the shared state,
 * disable the items and set _pending to the number of cleaners they start. Each cleaner's finish
 * event lowers _pending, and the last one restores the checks, resets the state and raises
 * CalculationFinished or CleanFinished. The size helpers turn byte totals into GB or MB text for
 * the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Threading;
using CleanDriveCommon;
using CleanDrive.Properties;
using ToolboxCommon;

namespace CleanDrive
{
    public class UICleanLogic
    {
        /// <summary>
        /// Ordered as Enum.GetNames returns the members, by value. getInfo indexes this list by
        /// enum value, so the members must run 0, 1, 2 and so on with no gaps.
        /// </summary>
        private static List<UICleanLogic> _infos = new List<UICleanLogic>();
        private static State _state = State.Wait;
        private static long _lastSize = 0;
        /// <summary>
        /// Counts the cleaners still to report in the current scan or clean. It is shared by both,
        /// so the two must not overlap.
        /// </summary>
        private static int _pending = 0;

        private Brush _brush;
        private UICleanItem _uiItem;
        private CleanerBase _cleaner;

        internal static IReadOnlyList<UICleanLogic> Infos { get { return _infos; } }
        public static event Action CalculationFinished;
        public static event Action CleanFinished;
        internal static bool InWork { get { return _state != State.Wait; } }

        public UICleanLogic(Brush brush, CleanerBase cleaner, UICleanItem ui)
        {
            _cleaner = cleaner;
            _uiItem = ui;
            _brush = brush;
        }

        public Brush Brush { get { return _brush; } }
        public UICleanItem UIItem { get { return _uiItem; } }
        public CleanerBase Cleaner { get { return _cleaner; } }

        private enum State
        {
            Wait,
            Calculating,
            Cleaning
        }

        private static List<CleanerBase> _cleaners = new List<CleanerBase>();

        static UICleanLogic()
        {
            var type = typeof(CleanItemsType);
            var enumStrings = ToolboxCommon.Utils.getEnumStringsFromAssembly<CleanItemsType>(type.Assembly);
            int index = 0;

            foreach (var name in Enum.GetNames(type))
            {
                var field = type.GetField(name);
                var value = (CleanItemsType)type.GetField(name).GetValue(null);
                var itemColorAttrib = (ItemColorAttribute)field.GetCustomAttributes(typeof(ItemColorAttribute), true).FirstOrDefault();
                var hoverColorAttrib = (ItemHoverColorAttribute)field.GetCustomAttributes(typeof(ItemHoverColorAttribute), true).FirstOrDefault();
                // An enum field without colour attributes is drawn in black.
                var color = (itemColorAttrib == null) ? Colors.Black : itemColorAttrib.Color;
                var hoverColor = (hoverColorAttrib == null) ? Colors.Black : hoverColorAttrib.Color;
                var backBrush = new SolidColorBrush(color);
                var foreBrush = new SolidColorBrush(hoverColor);
                // The cleaner type attribute is required, and its type needs a public
                // parameterless constructor; without either, the static constructor throws.
                var cleanerType = (CleanerTypeAttribute)field.GetCustomAttributes(typeof(CleanerTypeAttribute), true).FirstOrDefault();
                var constructor = cleanerType.Value.GetConstructor(new Type[] { });
                var tooltipAttrib = field.GetCustomAttribute<ItemTooltipAttribute>();
                string tooltip = "";

                if (tooltipAttrib != null)
                {
                    tooltip = ToolboxApplication.getResouceString(tooltipAttrib.Tooltip);
                }

                var cleaner = constructor.Invoke(new object[] { }) as CleanerBase;
                // Each cleaner reports on its own, so the shared handlers run once per cleaner
                // that finishes and act only on the last one of the run.
                cleaner.CalculationFinished += onCalculationFinished;
                cleaner.CleanFinished += onCleanFinished;
                _cleaners.Add(cleaner);

                // Takes the first NeedElevation attribute that says elevation is needed. Elevation
                // then counts only for users who are not administrators, so for an admin no item
                // needs it.
                var needElevateAttrib = (NeedElevationAttribute)field.GetCustomAttributes(typeof(NeedElevationAttribute), true).FirstOrDefault(x => ((NeedElevationAttribute)x).IsElevationNeeded);
                bool needElevation = !Utils.isCurrentUserAdmin();

                if (needElevation)
                {
                    needElevation = (needElevateAttrib != null) && needElevateAttrib.IsElevationNeeded;
                }

                var visibilityCheckAttribute = field.GetCustomAttribute<CheckVisibilityAttribute>();
                // The CheckVisibility attribute is required as well. index++ gives each UI item
                // its position in enum order.
                var uiItem = new UICleanItem(enumStrings[value], tooltip, cleaner, backBrush, foreBrush, needElevation, index++, visibilityCheckAttribute.Value);
                _infos.Add(new UICleanLogic(backBrush, cleaner, uiItem));
            }
        }

        /// <summary>
        /// Zero shows emptyByteFormat when showZeroBytes is set, otherwise gbEmpty. A size under
        /// 0.01 in GB units switches to MB text, and that MB value is floored at 0.01 so a tiny
        /// file never reads as zero.
        /// </summary>
        internal static string getTextForFileSize(long sizeInBytes, bool showZeroBytes = false)
        {
            double sizeInGbCut = sizeInBytes / SizeNomination.GB_DENOMINATOR;
            if (sizeInBytes == 0)
            {
                if(showZeroBytes == true)
                {
                    return Strings.emptyByteFormat;
                }
                return Strings.gbEmpty;
            }
            else if (sizeInGbCut < 0.01)
            {
                sizeInGbCut = sizeInBytes / SizeNomination.MB_DENOMINATOR;
                if (sizeInGbCut < 0.01)
                    sizeInGbCut = 0.01;
                return string.Format(Strings.mbFormat, sizeInGbCut);
            }
            return string.Format(Strings.gbFormat, sizeInGbCut);
        }

        /// <summary>
        /// Always produces GB text. Any non-zero size below 0.01 GB is shown as 0.01, so only
        /// exactly zero reads as empty.
        /// </summary>
        internal static string getTextForSize(long sizeInBytes)
        {
            double sizeInGbCut = sizeInBytes / SizeNomination.GB_DENOMINATOR;
            if (sizeInGbCut < 0.01)
            {
                if (sizeInBytes == 0)
                    return Strings.gbEmpty;
                else
                    sizeInGbCut = 0.01;
            }
            return string.Format(Strings.gbFormat, sizeInGbCut);
        }

        /// <summary>
        /// Rounds to two decimals in GB units, the precision that SizeSelected adds up.
        /// </summary>
        internal static double getCutSize(long sizeInBytes)
        {
            return Math.Round(sizeInBytes / SizeNomination.GB_DENOMINATOR, 2);
        }

        /// <summary>
        /// Once the last cleaner of the run has finished, records the clean date and moves the next
        /// reminder delayAfterCleanMonths months ahead. The state reset and the CleanFinished event
        /// follow half a second later on the timer.
        /// </summary>
        private static void onCleanFinished()
        {
            // With three cleaners running, _pending goes from 3 to 2 to 1 to 0, and only the third
            // call passes this check.
            if (--_pending > 0)
                return;
            App.CommonPrefs.LastCleanDate = DateTime.Now;
            App.CommonPrefs.CleanDriveShowNotifDate = DateTime.Now.AddMonths(CleanConstants.delayAfterCleanMonths);
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += (timerObj, e) =>
            {
                ((DispatcherTimer)timerObj).Stop();
                CEP.log(CEP.ACTION_STOP, new CEPDictionary()
                    { { "reason", "finished" } }, null);

                // InWork turns false only here for a clean, so the panel's check handler keeps
                // away from the saved list until this tick.
                _state = State.Wait;
                enableItems(true);
                if (CleanFinished != null)
                    CleanFinished();
                timer.Stop();
            };

            timer.Start();
        }

        /// <summary>
        /// True only if every entry's cleaner reports its folders on the system disk; with no
        /// entries it is true.
        /// </summary>
        public static bool allFoldersOnSameDisk()
        {
            foreach (var info in _infos)
            {
                if (!info.Cleaner.IsFolderListOnSystemDisk())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Disabling never clears a check: any item in the saved list that needs no elevation is
        /// re-checked. The disabled foreground is black only during a scan, so callers set _state
        /// before calling.
        /// </summary>
        private static void enableItems(bool enable)
        {
            var items = App.Prefs.Items;

            foreach (var i in _infos)
            {
                var ui = i.UIItem;
                ui.CheckEnabled = enable;
                if (!ui.NeedElevation && items.Contains(i.Cleaner.ItemType))
                {
                    ui.IsChecked = true;
                }

                ui.setBlackDisabledForeground(_state == State.Calculating);
                if (enable && ui.IsChecked)
                    ui.Size = i.Cleaner.RemainedSize;
            }
        }

        /// <summary>
        /// Once the last cleaner of the scan has finished, rebuilds checks from the saved prefs.
        /// Items that are disabled or need elevation end up unchecked. _lastSize keeps the full
        /// total for PreferredSize.
        /// </summary>
        private static void onCalculationFinished()
        {
            if (--_pending > 0)
                return;
            var items = App.Prefs.Items;
            foreach (var i in _infos)
            {
                var ui = i.UIItem;
                ui.IsChecked = ui.CheckEnabled && !ui.NeedElevation && items.Contains(i.Cleaner.ItemType);
                ui.updateControlsOnZeroSize();
            }
              
            _state = State.Wait;
            _lastSize = getSize(true);
            AmountIndicator.updateValue();

            if (CalculationFinished != null)
                CalculationFinished();
        }

        public static UICleanLogic getInfo(CleanItemsType item)
        {
            return _infos[(int)item];
        }

        /// <summary>
        /// _state is set first, so enableItems draws the disabled items in black for the scan.
        /// </summary>
        internal static void calculateSize()
        {
            _state = State.Calculating;
            enableItems(false);
            // Counted before any calculate call, so every finish event that arrives finds the full
            // count. Entries needing elevation are skipped and shown with size 0.
            _pending = _infos.Count(x => !x.UIItem.NeedElevation);

            foreach (var i in _infos)
            {
                var ui = i.UIItem;
                if (ui.NeedElevation)
                {
                    ui.Size = 0;
                    continue;
                }
                i.Cleaner.calculate();
            }
        }

        /// <summary>
        /// With full set, adds every entry's exact remaining bytes; otherwise only checked entries
        /// count.
        /// </summary>
        internal static long getSize(bool full)
        {
            long size = 0;

            foreach (var i in _infos)
            {
                var ui = i.UIItem;
                if (full || ui.IsChecked)
                {
                    size += i.Cleaner.RemainedSize;
                }
            }

            return size;
        }

        internal static long PreferredSize
        {
            get
            {
                // During a scan, the larger of the running total and the last finished total is
                // used. A last total of 5 GB with 2 GB found so far gives 5 GB, so the figure does
                // not drop while rescanning.
                if (_state == State.Calculating)
                    return Math.Max(getSize(true), _lastSize);
                else
                    return getSize(true);
            }
        }

        internal static long SizeSelected
        {
            get
            {
                // Adds each checked entry's rounded GB value and converts back to bytes, so the
                // total matches the two-decimal values. For example, 1.234 GB and 2.346 GB give
                // 1.23 + 2.35 = 3.58 GB; the final cast truncates.
                double size = 0;
                foreach (var i in _infos)
                {
                    if (i.UIItem.IsChecked)
                    {
                        size += getCutSize(i.Cleaner.RemainedSize);
                    }
                }

                return (long)(size * SizeNomination.GB_DENOMINATOR);
            }
        }

        internal static void startClean()
        {
            CEP.log(CEP.ACTION_START, null, null);
            _state = State.Cleaning;
            enableItems(false);
            // Counted after enableItems(false), which can re-check items from the saved list, so
            // those are counted and cleaned too.
            _pending = _infos.Count(x => x.UIItem.IsChecked);

            foreach (var i in _infos)
            {
                var ui = i.UIItem;
                if (ui.IsChecked)
                {
                    i.Cleaner.clean();
                }
                // Every check is locked, cleaned or not, until enableItems(true) runs after the
                // last cleaner.
                ui.CheckEnabled = false;
            }
        }

        internal static bool terminate()
        {
            bool result = false;
            foreach(var i in _infos)
            {
                // |= does not short-circuit, so every cleaner is asked to terminate even after one
                // returns true. The stop event is logged only if any did.
                result |= i.Cleaner.terminate();
            }

            if (result)
            {
                CEP.log(CEP.ACTION_STOP, new CEPDictionary()
                            { { "reason", "terminate" } }, null);
            }

            return result;
        }

        internal static bool HasWorkingCleaner
        {
            get
            {
                return _cleaners.Any(x => x.CleaningInProgress);
            }
        }
    }
}
