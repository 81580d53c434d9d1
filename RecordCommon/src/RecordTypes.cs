using System.ComponentModel;

namespace RecordCommon
{
    /// <summary>What a recording tool records.</summary>
    public enum RecordType
    {
        /// <summary>The whole desktop.</summary>
        Screen,
        /// <summary>The part of the desktop the tool's picker chose (<see cref="RecordHelper.CaptureArea"/>).</summary>
        Area,
    }

    /// <summary>The video quality: frame rate and compression.</summary>
    public enum RecordQuality
    {
        [Description("qualityLow")] Low,
        [Description("qualityMedium")] Medium,
        [Description("qualityHigh")] High,
    }

    /// <summary>How a recording ended; FilesHelper.cleanup removes the files each result leaves behind.</summary>
    public enum RecordResult
    {
        Stopped,
        MergeFailed,
        Cancelled,
        Failed,
        RecordInitFailed,
        SelectionFailed,
    }

    /// <summary>Where the sound of a recording comes from.</summary>
    public enum AudioDevType
    {
        None,
        /// <summary>A capture device (a microphone).</summary>
        Microphone,
        /// <summary>What the speakers play.</summary>
        Loopback,
    }

    /// <summary>
    /// One choice of sound source. A mixed one records the microphone and the speakers into two
    /// parts that are mixed when the recording is merged.
    /// </summary>
    public class CaptureEndPoint
    {
        public string Id { get; }
        public string Name { get; }
        public AudioDevType DevType { get; }
        public bool isMixed { get; }
        /// <summary>The capture device's id (Microphone).</summary>
        public string DeviceId { get; }

        public CaptureEndPoint(string id, string name, AudioDevType devType, bool mixed = false, string deviceId = null)
        {
            Id = id;
            Name = name;
            DevType = devType;
            isMixed = mixed;
            DeviceId = deviceId;
        }

        public override string ToString() => Name;
    }
}
