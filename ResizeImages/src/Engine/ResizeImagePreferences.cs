/*
 * Preferences for the image resizing tool: the output format, the metadata and proportion
 * switches, the unit a target size is given in, and the window size. Each is a dependency property
 * read and written through its wrapper.
 */
using System.Windows;
using ToolboxCommon;

namespace ResizeImages
{
	[ToolName("ResizeImages")]
	public class ResizeImagePreferences : ToolPreferences
	{
		/// <summary>
		/// Registered under a literal name that must stay equal to the wrapper's, as each of these
		/// is.
		/// </summary>
		public static readonly DependencyProperty ImgFormatProp = DependencyProperty.Register("ImgFormat", typeof(ResizeImageFormat), typeof(ResizeImagePreferences), new PropertyMetadata(ResizeImageFormat.Original));

		public ResizeImageFormat ImgFormat
		{
			get => (ResizeImageFormat)GetValue(ImgFormatProp);
			set => SetValue(ImgFormatProp, value);
		}

		/// <summary>
		/// Keeping metadata and keeping proportions both default to on.
		/// </summary>
		public static readonly DependencyProperty KeepImageMetadataProp = DependencyProperty.Register("KeepImageMetadata", typeof(bool), typeof(ResizeImagePreferences), new PropertyMetadata(true));

		public bool KeepImageMetadata
		{
			get => (bool)GetValue(KeepImageMetadataProp);
			set => SetValue(KeepImageMetadataProp, value);
		}

		public static readonly DependencyProperty PreserveProportionsProp = DependencyProperty.Register("PreserveProportions", typeof(bool), typeof(ResizeImagePreferences), new PropertyMetadata(true));

		public bool PreserveProportions
		{
			get => (bool)GetValue(PreserveProportionsProp);
			set => SetValue(PreserveProportionsProp, value);
		}

		/// <summary>
		/// A target size defaults to being given in ResizeMeasure.KB.
		/// </summary>
		public static readonly DependencyProperty ResizeMeasurementProp = DependencyProperty.Register("ResizeMeasurement", typeof(ResizeMeasure), typeof(ResizeImagePreferences), new PropertyMetadata(ResizeMeasure.KB));

		public ResizeMeasure ResizeMeasurement
		{
			get => (ResizeMeasure)GetValue(ResizeMeasurementProp);
			set => SetValue(ResizeMeasurementProp, value);
		}

		/// <summary>The window's size while images are listed.</summary>
		public static readonly DependencyProperty WindowSizeProp = DependencyProperty.Register("WindowSize", typeof(Size), typeof(ResizeImagePreferences), new PropertyMetadata(new Size(650, 499)));

		public Size WindowSize
		{
			get => (Size)GetValue(WindowSizeProp);
			set => SetValue(WindowSizeProp, value);
		}
	}
}
