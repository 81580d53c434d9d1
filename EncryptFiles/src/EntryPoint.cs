/*
 * Starts the tool through the shared entry point, passing its id, name and command-line arguments.
 */
using ToolboxCommon;
using EncryptFiles.Properties;

namespace EncryptFiles
{
	public class EntryPoint : EntryPointBase<EntryPoint, App>
	{
		[System.STAThread]
		public static void Main(string[] args)
		{
			Start(ToolsGuids.EncryptFiles, Strings.toolName, args);
		}
	}
}
