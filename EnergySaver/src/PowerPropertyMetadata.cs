/*
 * Adds to UI property metadata the option group a preference belongs to; Provider.init reads it to
 * register each power option natively.
 */
using System.Windows;

namespace EnergySaver
{
    public class PowerPropertyMetadata : UIPropertyMetadata  {
        public PowerPropertyMetadata(object defaultValue, SaverOptionsGroups optionGroup, PropertyChangedCallback propChangedCallback) : base(defaultValue, propChangedCallback) {
            OptionsGroup = optionGroup;
        }

        public SaverOptionsGroups OptionsGroup { get; private set; }
    }
}
