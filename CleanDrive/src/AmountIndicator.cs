/*
 * Draws a horizontal bar of colored segments, one per entry of UICleanLogic.Infos. Each segment's
 * width shows how much its checked cleaner would free, relative to UICleanLogic.PreferredSize. The
 * indicator listens to the global calculation and clean events. Each segment listens to its own
 * cleaner's progress events and to its item's CheckedChanged, and these mostly end in updateValue,
 * which animates the segment's Width toward its new share. The static updateValue reaches the
 * segments through Instance, so the indicator must be built, with UICleanLogic.Infos already
 * filled, before any of these events fire.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CleanDriveCommon;
using ToolboxCommon;

namespace CleanDrive
{
    public class AmountIndicator : StackPanel
    {
        /// <summary>
        /// Set by the most recently built indicator. The static updateValue walks this instance's
        /// children, so it is null until the constructor has run.
        /// </summary>
        internal static AmountIndicator Instance { get; private set; }

        public AmountIndicator()
        {
            Instance = this;
            UICleanLogic.CalculationFinished += updateValue;
            UICleanLogic.CleanFinished += updateValue;
            foreach (var info in UICleanLogic.Infos)
            {
                AmountSegment s = new AmountSegment(info);
                Children.Add(s);
            }
        }

        internal static double fullWidth
        {
            get
            {
                return 252d + 6d;
            }
        }
        /// <summary>
        /// Milliseconds an animation would take to cross the whole fullWidth; shorter moves take a
        /// proportional fraction of it.
        /// </summary>
        internal static readonly double EXPAND_TIME = 500.0;

        /// <summary>
        /// Refreshes every segment, not only the one whose cleaner changed, because all widths are
        /// divided by the shared UICleanLogic.PreferredSize.
        /// </summary>
        internal static void updateValue()
        {
            foreach (AmountSegment segment in Instance.Children)
            {
                segment.updateValue();
            }
        }
    }

    public class AmountSegment : Border
    {
        private UICleanLogic _info;
        private DoubleAnimation _animation = new DoubleAnimation();
        internal double _newWidth;

        internal AmountSegment(UICleanLogic info)
        {
            _info = info;
            _info.Cleaner.CalculationStarted += onCalculationStarted;
            _info.Cleaner.CalculationProgress += updateValue;
            _info.Cleaner.CalculationFinished += onCalculationFinished;
            _info.Cleaner.CleanProgress += updateValue;
            _info.Cleaner.CleanFinished += updateValue;
            info.UIItem.CheckedChanged += UIItem_CheckedChanged;
            _animation.Completed += animationCompleted;
            BorderThickness = new Thickness();
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Background = _info.Brush;
        }


        private void onCalculationFinished()
        {
            AmountIndicator.updateValue();

            UICleanItem item = _info.UIItem;
            // A cleaner that found no files gets its item's value block and checkbox disabled and
            // the box unchecked.
            if (!_info.Cleaner.ContainsFiles)
            {
                item.DisableHighlightButton();
            }
        }

        private void animationCompleted(object sender, EventArgs e)
        {
            // Targets under one pixel are stored as exactly zero. Writing the target to the local
            // Width means the segment keeps its final size once the next animateToValue removes
            // the animation.
            if (_newWidth < 1.0)
            {
                Width = _newWidth = 0.0;
            }
            else
            {
                Width = _newWidth;
            }
        }

        private void UIItem_CheckedChanged(CleanItemsType type)
        {
            AmountIndicator.updateValue();
        }

        internal void updateValue()
        {
            // An unchecked item collapses its segment to zero width, whatever its cleaner found.
            if (!_info.UIItem.IsChecked)
                animateToValue(0.0);
            else
                animateToValue(_info.Cleaner.RemainedSize);
        }

        private void animateToValue(double value)
        {
            // Sizes below ten times SizeNomination.MB_DENOMINATOR are treated as nothing, so tiny
            // amounts get no visible sliver.
            if (value < 10 * SizeNomination.MB_DENOMINATOR)
            {
                value = 0.0;
            }

            // Removes any running width animation before the new one is set up; the new animation
            // starts from the current ActualWidth.
            BeginAnimation(WidthProperty, null);

            double preferredSize = UICleanLogic.PreferredSize;
            if (AmountIndicator.fullWidth == 0)
                return;
            // A zero PreferredSize is replaced by 1 so the division below stays finite.
            if (preferredSize == 0)
                preferredSize = 1.0;
            // Worked example: with fullWidth 258, a value of half the preferred size gives
            // _newWidth 129, and growing from width 0 takes 129 * 500 / 258 = 250 ms.
            _newWidth = value * AmountIndicator.fullWidth / preferredSize;
            double time = Math.Abs(_newWidth - ActualWidth) * AmountIndicator.EXPAND_TIME / AmountIndicator.fullWidth;
            _animation.From = ActualWidth;
            _animation.To = _newWidth;
            _animation.Duration = TimeSpan.FromMilliseconds(time);
            BeginAnimation(WidthProperty, _animation);
        }

        private void onCalculationStarted()
        {
            // Only a cleaner with folders to scan makes its item visible, while the segment is
            // reset to zero width at every start.
            if (!_info.Cleaner.IsFolderListEmpty())
            {
                _info.UIItem.CheckboxVisibility = Visibility.Visible;
            }
            Width = 0;
        }
    }
}
