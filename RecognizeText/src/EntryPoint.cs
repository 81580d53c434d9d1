/*
 * Starts the text recognition tool through EntryPointBase with its id, localized name and
 * command-line arguments.
 */
namespace RecognizeText
{
    using System;
    using ToolboxCommon;

    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args) => Start(ToolsGuids.RecognizeText, Properties.Strings.toolName, args);
    }
}
