/*
 * Stores traffic snapshots as JSON, one yyyyMM.json file per month, and exports them as CSV. Each
 * DataEntriesList is one snapshot: a Guid, a timestamp and per-network counters. updateEntries
 * merges live counters into a snapshot, rereads that snapshot's month file, replaces or appends it
 * by Id and rewrites the whole file. Export reads every month file, orders the snapshots by time
 * and sums the counters per network for each day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ToolboxCommon;
using System.Web.Script.Serialization;

namespace NetworkUsage {
  internal static class HistoryManager {
    /// <summary>
    /// Folder under the user's local application data that holds the month files.
    /// </summary>
    internal static string DataFolderPath {
      get {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DradeLin\\NetworkUsage");
      }
    }

    /// <summary>
    /// Returns the latest snapshot for the day, or a new unsaved one. For a month with no data, the
    /// midnight placeholder added by getEntriesForMonth matches the day and is returned.
    /// </summary>
    internal static DataEntriesList getWorkingEntryForDay(DateTime dt) {
      var monthEntries = getEntriesForMonth(dt);
      var dayEntries = monthEntries.Where(x => x.Timestamp.Date == dt.Date).OrderBy(x => x.Timestamp).ToList();
      return dayEntries.Count == 0 ? DataEntriesList.createNew(dt) : dayEntries.Last();
    }

    // dt is the day, for which we need to get the entries
    internal static List<DataEntriesList> getEntriesForMonth(DateTime dt) {
      createDataFolder();
      // The file name is the year and the two-digit month, such as yyyyMM.json; every day of a
      // month shares one file.
      string fileName = dt.ToString("yyyyMM") + ".json";
      fileName = Path.Combine(DataFolderPath, fileName);
      // A missing or unparsable file gives null, which is treated as empty. The result is
      // therefore never empty.
      var res = readEntriesFromFile(fileName) ?? new List<DataEntriesList>();
      if (res.Count == 0) { // just for safety
        var newDt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);
        res.Add(DataEntriesList.createNew(newDt));
        if (!File.Exists(fileName)) // an unreadable month file keeps its history
          saveEntriesToFile(fileName, res);
      }

      return res;
    }

    /// <summary>
    /// File.CreateText replaces the whole file. Failures are logged and not thrown, so callers
    /// cannot tell that a save failed.
    /// </summary>
    private static void saveEntriesToFile(string file, List<DataEntriesList> entries) {
      var ser = new JavaScriptSerializer();
      var json = ser.Serialize(entries);
      try {
        using (var fs = File.CreateText(file)) {
          fs.Write(json);
          fs.Flush();
        }
      } catch (Exception ex) {
        Logging.LOG($"Failed to save data to file {file}: {ex}");
      }
    }

    /// <summary>
    /// Changes the snapshot in place. Stored counters are replaced with the live values, not added
    /// to them.
    /// </summary>
    internal static void updateEntries(DataEntriesList snapshot, List<NetworkChannelInfo> networks) {
      var leftNetworks = new List<NetworkChannelInfo>(networks);
      foreach (var ent in snapshot.Entries) {
        // Ids are compared as strings without case, since the stored ID is the Guid text.
        var match = leftNetworks.Find(x => x.Id.ToString().Equals(ent.ID, StringComparison.InvariantCultureIgnoreCase));
        if (match != null) {
          ent.update(match);
          leftNetworks.Remove(match);
        }
      }

      foreach (var network in leftNetworks) {
        snapshot.Entries.Add(new NetworkInfoEntry(network));
      }

      // The month file is chosen by the snapshot's own timestamp, not by the current date.
      var allForMonth = getEntriesForMonth(snapshot.Timestamp);
      int idx = allForMonth.FindIndex((x => x.Id == snapshot.Id));
      if (idx < 0) {
        allForMonth.Add(snapshot);
      } else {
        allForMonth[idx] = snapshot;
      }
      saveMonthEntries(allForMonth);
    }

    /// <summary>
    /// The target month comes from the first element, which is never missing because
    /// getEntriesForMonth returns a non-empty list.
    /// </summary>
    private static void saveMonthEntries(List<DataEntriesList> entries) {
      var dt = entries[0].Timestamp;
      createDataFolder();
      string fileName = dt.ToString("yyyyMM") + ".json";
      fileName = Path.Combine(DataFolderPath, fileName);
      saveEntriesToFile(fileName, entries);
    }

    /// <summary>
    /// Returns null both when the file is missing and when reading or parsing fails, so callers
    /// treat the two cases alike.
    /// </summary>
    private static List<DataEntriesList> readEntriesFromFile(string file) {
      if (File.Exists(file)) {
        try {
          return parseEntries(File.ReadAllText(file));
        } catch (Exception ex) {
          Logging.LOG($"Failed to read data from file {file}: {ex}");
        }
      }

      return null;
    }

    /// <summary>
    /// JavaScriptSerializer maps public properties only, so the internal Timestamp is restored
    /// through TimestampStr.
    /// </summary>
    private static List<DataEntriesList> parseEntries(string json) {
      var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
      return ser.Deserialize<List<DataEntriesList>>(json);
    }

    private static void createDataFolder() {
      string dir = DataFolderPath;
      if (!Directory.Exists(dir)) {
        Directory.CreateDirectory(dir);
      }
    }

    internal static void exportData(string fileToExport) {
      // we need all files for month named yyyyMM.json, exception will be handled by the caller
      var files = Directory.GetFiles(DataFolderPath, "??????.json");
      var allEntries = new List<DataEntriesList>();
      foreach (var file in files) {
        var entries = readEntriesFromFile(file);
        if (entries != null) {
          allEntries.AddRange(entries);
        }
      }

      // The sort places all snapshots of one day next to each other, which the per-day totals in
      // writeAccumulatedData rely on.
      allEntries.Sort((x, y) => x.Timestamp.CompareTo(y.Timestamp));

      // accumulate today's entries, that appear throughout the day
      try {
        using (var fs = File.CreateText(fileToExport)) {
          fs.WriteLine("Date,Network,Upload,Download,Total");
          writeAccumulatedData(fs, allEntries);
          fs.Flush();
        }
        // Explorer is opened on the UI thread only after the file was written without error.
        Utils.execInDispatcher(() => { Utils.showFileInExplorer(fileToExport); });
      } catch (Exception ex) {
        Logging.LOG($"Failed to write export file {fileToExport}: {ex}");
      }
    }

    /// <summary>
    /// Adds up every snapshot of a day for each network ID. Two snapshots with 100 and 50 sent give
    /// 150. A day's rows are written when the date changes, and once more at the end.
    /// </summary>
    private static void writeAccumulatedData(StreamWriter fs, List<DataEntriesList> entries) {
      // The first date change writes nothing, because the list is still empty then.
      var currDay = DateTime.MinValue;
      var accumEntries = new List<NetworkInfoEntry>();

      for (int idx = 0; idx < entries.Count; idx++) {
        var dayEntry = entries[idx];
        if (dayEntry.Timestamp.Date != currDay) {
          writeNetworksData(currDay, fs, accumEntries);
          accumEntries.Clear(); // start from scratch
          currDay = dayEntry.Timestamp.Date;
        }

        foreach (var netEnt in dayEntry.Entries) {
          var match = accumEntries.Find(x => x.ID == netEnt.ID);
          if (match == null) {
            match = new NetworkInfoEntry() {ID = netEnt.ID};
            accumEntries.Add(match);
          }

          // The name from the last snapshot of the day is the one shown.
          match.Name = netEnt.Name;
          match.Sent += netEnt.Sent;
          match.Received += netEnt.Received;
        }
      }

      writeNetworksData(currDay, fs, accumEntries);
    }

    private static void writeNetworksData(DateTime dt, StreamWriter fs, List<NetworkInfoEntry> nets) {
      // sort by name
      if (nets.Count == 0) {
        return;
      }

      // Invariant culture keeps number formatting independent of the user's locale, and the quotes
      // guard values that contain commas.
      var inv = CultureInfo.InvariantCulture;

      foreach (var net in nets.OrderBy(x => x.Name)) {
        var line = $"{dt:yyyy-MM-dd}," + $"\"{net.Name}\",";
        line += "\"" + Observer.amountToString(net.Sent, inv) + "\",";
        line += "\"" + Observer.amountToString(net.Received, inv) + "\",";
        line += "\"" + Observer.amountToString(net.Sent + net.Received, inv) + "\"";
        fs.WriteLine(line);
      }
    }
  }

  [Serializable]
  internal class NetworkInfoEntry {
    /// <summary>
    /// The parameterless constructor is needed by the deserializer and by the export totals.
    /// </summary>
    public NetworkInfoEntry() {
    }

    public NetworkInfoEntry(NetworkChannelInfo netInfo) {
      ID = netInfo.Id.ToString();
      update(netInfo);
    }

    /// <summary>
    /// Network channel id
    /// </summary>
    public string ID { get; set; }

    /// <summary>
    /// Network channel name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Network channel description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// This network upload traffic
    /// </summary>
    public ulong Sent { get; set; }

    /// <summary>
    /// This network download traffic
    /// </summary>
    public ulong Received { get; set; }

    /// <summary>
    /// Wifi, Ethernet, or HotSpot
    /// </summary>
    public NetworkChannelType Type { get; set; }

    /// <summary>
    /// Copies the current counters and replaces any earlier values.
    /// </summary>
    internal void update(NetworkChannelInfo net) {
      Name = net.Name;
      Description = net.Description;
      Sent = net.Sent;
      Received = net.Received;
      Type = net.Type;
    }
  }

  [Serializable]
  internal class DataEntriesList {
    /// <summary>
    /// Kept to the second, so finer parts of a Timestamp are lost after saving and loading.
    /// </summary>
    internal const string DATE_FORMAT = "yyyy.MM.dd HH:mm:ss";
    private List<NetworkInfoEntry> _entries;

    public Guid Id { get; set; }

    /// <summary>
    /// Not serialized directly; it is stored and restored only through TimestampStr.
    /// </summary>
    internal DateTime Timestamp { get; set; }

    /// <summary>
    /// If parsing fails, the failure is logged and Timestamp keeps its default value.
    /// </summary>
    public string TimestampStr {
      get { return Timestamp.ToString(DATE_FORMAT); }
      set {
        DateTime res;
        if (DateTime.TryParseExact(value, DATE_FORMAT, null, DateTimeStyles.AssumeLocal, out res)) {
          Timestamp = res;
        } else {
          Logging.LOGEXT($"Failed to convert string '{value}' to DateTime");
        }
      }
    }

    /// <summary>
    /// Created on first read, so the getter never returns null, even after null is assigned.
    /// </summary>
    public List<NetworkInfoEntry> Entries {
      get {
        if (_entries == null) {
          _entries = new List<NetworkInfoEntry>();
        }

        return _entries;
      }
      set {_entries = value; }
    }

    /// <summary>
    /// Each new snapshot gets a fresh Guid, so updateEntries appends it on its first save.
    /// </summary>
    internal static DataEntriesList createNew(DateTime dt) {
      return new DataEntriesList() {Timestamp = dt.ToLocalTime(), Id = Guid.NewGuid()};
    }
  }
}
