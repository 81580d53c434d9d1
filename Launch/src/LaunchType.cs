namespace Launch
{
	/// <summary>
	/// What an item of the set is, which decides how it is checked before it is opened.
	/// </summary>
	public enum LaunchType
	{
		File,
		Folder,
		Link
	}
}
