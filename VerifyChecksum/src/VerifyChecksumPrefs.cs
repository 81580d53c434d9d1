/*
 * Declares the tool's stored choice of checksum algorithm, a ChecksumType dependency property that
 * defaults to SHA256 and is read each time a calculation object is created.
 */
using System.Windows;
using ToolboxCommon;

namespace VerifyChecksum
{
    [ToolName("VerifyChecksum")]
    public class VerifyChecksumPrefs : ToolPreferences
    {
        public static readonly DependencyProperty ChecksumProp = DependencyProperty.Register("Checksum",typeof(ChecksumType),typeof(VerifyChecksumPrefs),new UIPropertyMetadata(ChecksumType.SHA256));

        public ChecksumType Checksum
		{
			get => (ChecksumType)GetValue(ChecksumProp); 
            set => SetValue(ChecksumProp, value); 
		}
    }
}
