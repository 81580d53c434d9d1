using System;
using System.Windows;
using System.Windows.Controls;

namespace BreakTime;

/// <summary>The action button of the break windows: its title, and ButtonPressed when it is pressed.</summary>
public partial class SplitButton : UserControl
{
    public static readonly DependencyProperty TitleProp = DependencyProperty.Register("Title", typeof(string), typeof(SplitButton), new PropertyMetadata(""));

    public string Title
    {
        get => (string)GetValue(TitleProp);
        set => SetValue(TitleProp, value);
    }

    public event Action ButtonPressed;

    public SplitButton()
    {
        InitializeComponent();
    }

    void mainButton_Click(object sender, RoutedEventArgs e)
    {
        ButtonPressed?.Invoke();
    }
}
