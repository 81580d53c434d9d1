/*
 * Fixes the generic EnumToStringExtension to SnoozeDuration, giving XAML a non-generic type it can
 * name.
 */
using System.Windows.Markup;
using ToolboxCommon;

namespace BreakTime
{
    public sealed class SnoozeEnumExtension : EnumToStringExtension<SnoozeDuration>
    {
        public SnoozeEnumExtension() { }
    }
}
