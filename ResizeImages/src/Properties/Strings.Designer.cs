using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace ResizeImages.Properties
{
	public class Strings
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal Strings()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("ResizeImages.Properties.Strings", typeof(Strings).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		private static string Get(string key) => ResourceManager.GetString(key, resourceCulture);

		public static string aboutText => Get(nameof(aboutText));
		public static string addPhoto => Get(nameof(addPhoto));
		public static string changeTxt => Get(nameof(changeTxt));
		public static string chkFileSize => Get(nameof(chkFileSize));
		public static string chkImageSize => Get(nameof(chkImageSize));
		public static string chkKeepImageMetadata => Get(nameof(chkKeepImageMetadata));
		public static string convertedImgs => Get(nameof(convertedImgs));
		public static string convertedNotif => Get(nameof(convertedNotif));
		public static string convertedResizedNotif => Get(nameof(convertedResizedNotif));
		public static string description => Get(nameof(description));
		public static string dropDescription => Get(nameof(dropDescription));
		public static string errImageProcess => Get(nameof(errImageProcess));
		public static string height => Get(nameof(height));
		public static string images => Get(nameof(images));
		public static string imagesFailedDesc => Get(nameof(imagesFailedDesc));
		public static string imgCountDesc => Get(nameof(imgCountDesc));
		public static string imgCountDesc_images_few => Get(nameof(imgCountDesc_images_few));
		public static string imgCountDesc_images_many => Get(nameof(imgCountDesc_images_many));
		public static string imgCountDesc_images_one => Get(nameof(imgCountDesc_images_one));
		public static string imgCountDesc_images_other => Get(nameof(imgCountDesc_images_other));
		public static string keywords => Get(nameof(keywords));
		public static string lblFormat => Get(nameof(lblFormat));
		public static string lblImageSize => Get(nameof(lblImageSize));
		public static string lblResizeBy => Get(nameof(lblResizeBy));
		public static string original => Get(nameof(original));
		public static string originalValues => Get(nameof(originalValues));
		public static string preserveProps => Get(nameof(preserveProps));
		public static string processImages => Get(nameof(processImages));
		public static string processingImgs => Get(nameof(processingImgs));
		public static string processingMsg => Get(nameof(processingMsg));
		public static string resize => Get(nameof(resize));
		public static string resizedNotif => Get(nameof(resizedNotif));
		public static string resultSize => Get(nameof(resultSize));
		public static string scaleProp => Get(nameof(scaleProp));
		public static string selectFolderTitle => Get(nameof(selectFolderTitle));
		public static string show => Get(nameof(show));
		public static string sizeDesc => Get(nameof(sizeDesc));
		public static string sizeDiffDesc => Get(nameof(sizeDiffDesc));
		public static string tabResizeImages => Get(nameof(tabResizeImages));
		public static string targetSize => Get(nameof(targetSize));
		public static string tip => Get(nameof(tip));
		public static string titleResizeFailed => Get(nameof(titleResizeFailed));
		public static string toolName => Get(nameof(toolName));
		public static string tooltipAspectRatio => Get(nameof(tooltipAspectRatio));
		public static string tooltipCloseFile => Get(nameof(tooltipCloseFile));
		public static string txtCalculatingSize => Get(nameof(txtCalculatingSize));
		public static string txtFileSize => Get(nameof(txtFileSize));
		public static string width => Get(nameof(width));
	}
}
