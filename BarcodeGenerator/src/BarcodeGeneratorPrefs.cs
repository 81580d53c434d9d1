/*
 * Holds the tool's selected encoding type as a dependency property on a ToolPreferences subclass
 * tagged with the tool name. The default type is QR_CODE.
 */
using System.Windows;
using ToolboxCommon;

using static ToolboxCommon.CEP;

namespace BarcodeGenerator
{
    [ToolName("BarcodeGenerator")]
    public class BarcodeGeneratorPrefs : ToolPreferences
    {
        public EncodedTypes CurrentType
        {
            get => (EncodedTypes)GetValue(CurrentTypeProp);
            set => SetValue(CurrentTypeProp, value);
        }
        public static readonly DependencyProperty CurrentTypeProp = DependencyProperty.Register(nameof(CurrentType), typeof(EncodedTypes), typeof(BarcodeGeneratorPrefs), new UIPropertyMetadata(EncodedTypes.QR_CODE));
    }
}
