/*
 * Declares what a time-entry helper supplies: the list of selectable times, keystroke checks for a
 * ComboBox and its TextBox, and adjustment of picked text.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace BreakTime
{
    public interface ITime
    {
        int DesignatorLength { get; }
        int TimeLength { get; }
        string SelectedTime { get; set; }
        string ItemStringFormat { get; }
        List<string> FillTimes();
        void ValidateOnPreviewKeyDown(KeyEventArgs e, ComboBox timePicker, TextBox textTime);
        string AdjustTimePicked(string timePickerText);
    }
}
