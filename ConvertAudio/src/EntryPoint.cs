/*
 * Entry point that passes the tool's id, localized name and arguments to the shared startup base.
 */
using System;
using ToolboxCommon;
using Strings = ConvertAudio.Properties.Strings;

namespace ConvertAudio {
	public class EntryPoint : EntryPointBase<EntryPoint, App>
	{
		[STAThread]

		public static void Main( string[] args ) {
			Start( ToolsGuids.ConvertAudio, Strings.toolName, args );
		}
	}
}
