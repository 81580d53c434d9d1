using ConvertCommon;
using ToolboxCommon;

namespace ConvertAudio {
    public sealed class ContainerToStringConverter : EnumToStringConverter<AudioOutputContainer> { }

    /// <summary>
    /// Supplies the enum values for the format combo box.
    /// </summary>
    public sealed class ContainerEnumExtension : EnumToStringExtension<AudioOutputContainer> { }
}
