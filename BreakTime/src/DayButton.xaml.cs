/*
 * A toggle button for one weekday that carries a display label, a DayOfWeek id and a corner
 * thickness as dependency properties. When clicked it raises OnDaySelected with itself, so a
 * parent can tell which day was toggled and read its DayId.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BreakTime
{
    public partial class DayButton : ToggleButton
    {
        public static readonly DependencyProperty DayProp = DependencyProperty.Register("Day", typeof(string), typeof(DayButton),
            new UIPropertyMetadata(null));

        public string Day
        {
            get => (string)GetValue(DayProp);
            set => SetValue(DayProp, value);
        }

        /// <summary>
        /// Defaults to Sunday, so a button whose DayId is never set reports Sunday.
        /// </summary>
        public static readonly DependencyProperty DayIdProp = DependencyProperty.Register("DayId", typeof(DayOfWeek), typeof(DayButton),
           new UIPropertyMetadata(DayOfWeek.Sunday));

        public DayOfWeek DayId
        {
            get => (DayOfWeek)GetValue(DayIdProp);
            set => SetValue(DayIdProp, value);
        }

        public static readonly DependencyProperty ButtonCornerBorderProp = DependencyProperty.Register("ButtonCornerBorder", typeof(Thickness), typeof(DayButton),
           new UIPropertyMetadata(new Thickness(0)));

        public Thickness ButtonCornerBorder
        {
            get => (Thickness)GetValue(ButtonCornerBorderProp);
            set => SetValue(ButtonCornerBorderProp, value);
        }

        public event Action<DayButton> OnDaySelected;

        public DayButton()
        {
            InitializeComponent();

            // Bindings in this control's XAML resolve against _this.
            DataContext = _this;
        }

        private void _this_Click(object sender, RoutedEventArgs e)
        {
            // Passes the button itself, so one handler can serve several day buttons and read
            // DayId and IsChecked from the sender.
            OnDaySelected(this);
        }
    }
}
