using System;
using ToolboxCommon;

namespace PresentationMode
{
	public class EntryPoint : EntryPointBase<EntryPoint, App>
	{
		/// <summary>
		/// WPF needs the entry thread to be single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Start(ToolsGuids.PresentationMode, Properties.Strings.toolName, args);
		}
	}
}
