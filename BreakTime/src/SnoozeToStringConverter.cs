/*
 * Fixes the generic EnumToStringConverter to SnoozeDuration, giving XAML a non-generic converter
 * type it can name.
 */
using System.Windows.Markup;
using ToolboxCommon;

namespace BreakTime
{
    public sealed class SnoozeToStringConverter : EnumToStringConverter<SnoozeDuration>
    {
        public SnoozeToStringConverter() { }
    }
}
