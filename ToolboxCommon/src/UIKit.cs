using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>
    /// Attached colours and size for a CheckBox. Setting any of them gives the box the toolkit's
    /// check box look (Themes/UIKit.xaml), whose template reads them.
    /// </summary>
    public static class UIKit
    {
        static Style _checkBoxStyle;

        public static readonly DependencyProperty CheckedBackgroundProperty = register("CheckedBackground", typeof(Brush), null);
        public static readonly DependencyProperty CheckedHoverBackgroundProperty = register("CheckedHoverBackground", typeof(Brush), null);
        public static readonly DependencyProperty CheckedPressedBackgroundProperty = register("CheckedPressedBackground", typeof(Brush), null);
        public static readonly DependencyProperty CheckedDisbledBackgroundProperty = register("CheckedDisbledBackground", typeof(Brush), null);
        public static readonly DependencyProperty CheckedBorderProperty = register("CheckedBorder", typeof(Brush), null);
        public static readonly DependencyProperty CheckedDisbledMarkProperty = register("CheckedDisbledMark", typeof(Brush), null);
        public static readonly DependencyProperty HoverBorderProperty = register("HoverBorder", typeof(Brush), null);
        public static readonly DependencyProperty DisabledForegroundProperty = register("DisabledForeground", typeof(Brush), Brushes.Gray);
        public static readonly DependencyProperty CheckSizeProperty = register("CheckSize", typeof(double), 16d);

        static DependencyProperty register(string name, Type type, object defaultValue)
            => DependencyProperty.RegisterAttached(name, type, typeof(UIKit), new PropertyMetadata(defaultValue, applyStyle));

        static void applyStyle(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CheckBox checkBox && checkBox.Style == null)
            {
                _checkBoxStyle ??= (Style)new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/ToolboxCommon;component/Themes/UIKit.xaml")
                }["UIKitCheckBox"];
                checkBox.Style = _checkBoxStyle;
            }
        }

        public static void SetCheckedBackground(CheckBox element, Brush value) => element.SetValue(CheckedBackgroundProperty, value);
        public static Brush GetCheckedBackground(CheckBox element) => (Brush)element.GetValue(CheckedBackgroundProperty);

        public static void SetCheckedHoverBackground(CheckBox element, Brush value) => element.SetValue(CheckedHoverBackgroundProperty, value);
        public static Brush GetCheckedHoverBackground(CheckBox element) => (Brush)element.GetValue(CheckedHoverBackgroundProperty);

        public static void SetCheckedPressedBackground(CheckBox element, Brush value) => element.SetValue(CheckedPressedBackgroundProperty, value);
        public static Brush GetCheckedPressedBackground(CheckBox element) => (Brush)element.GetValue(CheckedPressedBackgroundProperty);

        public static void SetCheckedDisbledBackground(CheckBox element, Brush value) => element.SetValue(CheckedDisbledBackgroundProperty, value);
        public static Brush GetCheckedDisbledBackground(CheckBox element) => (Brush)element.GetValue(CheckedDisbledBackgroundProperty);

        public static void SetCheckedBorder(CheckBox element, Brush value) => element.SetValue(CheckedBorderProperty, value);
        public static Brush GetCheckedBorder(CheckBox element) => (Brush)element.GetValue(CheckedBorderProperty);

        public static void SetCheckedDisbledMark(CheckBox element, Brush value) => element.SetValue(CheckedDisbledMarkProperty, value);
        public static Brush GetCheckedDisbledMark(CheckBox element) => (Brush)element.GetValue(CheckedDisbledMarkProperty);

        public static void SetHoverBorder(CheckBox element, Brush value) => element.SetValue(HoverBorderProperty, value);
        public static Brush GetHoverBorder(CheckBox element) => (Brush)element.GetValue(HoverBorderProperty);

        public static void SetDisabledForeground(CheckBox element, Brush value) => element.SetValue(DisabledForegroundProperty, value);
        public static Brush GetDisabledForeground(CheckBox element) => (Brush)element.GetValue(DisabledForegroundProperty);

        public static void SetCheckSize(CheckBox element, double value) => element.SetValue(CheckSizeProperty, value);
        public static double GetCheckSize(CheckBox element) => (double)element.GetValue(CheckSizeProperty);
    }
}
