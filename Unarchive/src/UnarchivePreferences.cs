/*
 * Holds Unarchive preferences: the output-folder settings and the completed-items list, kept as
 * bytes in a dependency property.
 */
using System.Collections.Generic;
using System.Windows;
using ArchiveCommon;
using ToolboxCommon;

namespace Unarchive
{
    [ToolName("Unarchive")]
    public class UnarchivePreferences : ToolPreferences
    {
        public static new FolderPreferences FolderPrefs
        {
            // Each read builds a new FolderPreferences object, so changes made to one instance are
            // not kept on this property.
            get { return new FolderPreferences(PreferencesOutputFolders.Unarchive, Utils.getCurrentToolName()); }
        }

        public static readonly DependencyProperty completedItemsProp = DependencyProperty.Register(nameof(CompletedItemsList), typeof(byte[]), typeof(UnarchivePreferences));

        public List<CompletedItem> CompletedItemsList
        {
            // The list is stored as a byte array in completedItemsProp and converted on every get
            // and set.
            get { return BinarySerializer<CompletedItem>.Serialize((byte[])GetValue(completedItemsProp)); }
            set { SetValue(completedItemsProp, BinarySerializer<CompletedItem>.DeSerialize(value)); }
        }
    }
}
