namespace Archive;

using System.Collections.Generic;
using System.Windows;
using ArchiveCommon;
using ToolboxCommon;

[ToolName("Archive")]
public class ArchivePreferences : ToolPreferences
{
    /// <summary>The Archive output-folder setting of the running tool.</summary>
    public static new FolderPreferences FolderPrefs => new (PreferencesOutputFolders.Archive, Utils.getCurrentToolName());

    public static readonly DependencyProperty protectWithPasswordProp = DependencyProperty.Register(nameof(ProtectWithPassword), typeof(bool), typeof(ArchivePreferences), new PropertyMetadata(false));

    public static readonly DependencyProperty completedItemsProp = DependencyProperty.Register(nameof(CompletedItemsList), typeof(byte[]), typeof(ArchivePreferences));

    /// <summary>Each archive is made with a password, asked for before it starts.</summary>
    public bool ProtectWithPassword
    {
        get => (bool)GetValue(protectWithPasswordProp);
        set => SetValue(protectWithPasswordProp, value);
    }

    /// <summary>The finished archives, kept as bytes; a change is kept when the list is assigned back.</summary>
    public List<CompletedItem> CompletedItemsList
    {
        get => BinarySerializer<CompletedItem>.Serialize((byte[])GetValue(completedItemsProp));
        set => SetValue(completedItemsProp, BinarySerializer<CompletedItem>.DeSerialize(value));
    }
}
