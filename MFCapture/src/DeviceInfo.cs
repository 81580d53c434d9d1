/*
 * Describes one device by name and ID; ID falls back to Name while unset.
 */
namespace MFCapture
{
	public class DeviceInfo
	{
		private string _id;

		public string Name { get; set; }
		public string ID
		{
			get { return _id ?? Name; }
			set { _id = value; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
