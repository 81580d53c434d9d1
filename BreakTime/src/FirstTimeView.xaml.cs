using System.Windows;
using System.Windows.Controls;

namespace BreakTime;

/// <summary>The introduction shown on the first launch; Next leads to the preferences.</summary>
public partial class FirstTimeView : UserControl
{
    public FirstTimeView()
    {
        InitializeComponent();
    }

    void next_Click(object sender, RoutedEventArgs e)
    {
        (Window.GetWindow(this) as MainWindow)?.closeFirstTimePanel();
    }
}
