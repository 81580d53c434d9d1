/*
 * Starts the MeasureColor tool through the shared entry point, with its GUID and name.
 */
using System;
using ToolboxCommon;

namespace MeasureColor
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args) => Start(ToolsGuids.MeasureColor, "MeasureColor", args);
    }
}
