/*
 * Starts the tool through the shared entry-point base with its id, name and command-line
 * arguments.
 */
namespace Archive;

using ToolboxCommon;

public class EntryPoint : EntryPointBase<EntryPoint, App>
{
    [System.STAThread]
    public static void Main(string[] args)
    {
        Start(ToolsGuids.Archive, Properties.Strings.toolName, args);
    }
}
