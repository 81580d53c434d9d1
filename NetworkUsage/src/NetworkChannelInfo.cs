namespace NetworkUsage {
  /// <summary>
  /// The kind of a network adapter; GeneralPanel shows a sign for each.
  /// </summary>
  public enum NetworkChannelType {
    Other,
    Ethernet,
    Wifi,
    HotSpot,
    Bluetooth,
    Cellular
  }

  /// <summary>
  /// One network adapter and the bytes it sent and received: raw counters as read from the
  /// system, or the day's traffic as the Observer hands it on.
  /// </summary>
  public class NetworkChannelInfo {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public ulong Sent { get; set; }
    public ulong Received { get; set; }
    public NetworkChannelType Type { get; set; }
    public bool IsActive { get; set; }

    internal NetworkChannelInfo clone() {
      return (NetworkChannelInfo)MemberwiseClone();
    }
  }

  /// <summary>
  /// Transfer speed in bytes per second.
  /// </summary>
  public class Measurement {
    public ulong Upload { get; set; }
    public ulong Download { get; set; }
  }
}
