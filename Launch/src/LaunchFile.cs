/*
 * Serializable record of one launch entry: its position, file, path, type and invalid flag.
 */
using System;

namespace Launch
{
	[Serializable]
	public class LaunchFile
	{
		public int Index { get; set; }

		public string FileName { get; set; }

		public string LaunchPath { get; set; }

		public LaunchType LaunchType { get; set; }

		public bool IsInvalid { get; set; }
	}
}
