/*
 * Keeps the launch entries as binary-serialized bytes in a dependency property, deserialized once
 * into a static cached list that callers edit and SaveAll writes back. It also raises a
 * notification whose action carries the paths of entries marked invalid, and removes those entries
 * when they are passed back as arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Notifications;

namespace Launch
{
	[ToolName("Launch")]
	public class LaunchPreferences : ToolPreferences
	{
		public static readonly DependencyProperty launchFilesProp = DependencyProperty.Register(nameof(launchFileData), typeof(byte[]), typeof(LaunchPreferences));
		/// <summary>
		/// This cache is static, so every instance shares one list.
		/// </summary>
		private static List<LaunchFile> _launchFiles = null;

		public byte[] launchFileData
		{
			get { return (byte[])GetValue(launchFilesProp); }
			set { SetValue(launchFilesProp, value); }
		}

		public List<LaunchFile> launchFiles
		{
			get
			{
				if (launchFileData == null)
				{
					return _launchFiles ?? (_launchFiles = new List<LaunchFile>());
				}

				// Deserialization runs only while the cache is empty, so later changes to
				// launchFileData are not reread.
				if (_launchFiles == null)
				{
					using (var ms = new MemoryStream(launchFileData))
					{
						BinaryFormatter bf = new BinaryFormatter();
						try
						{
							_launchFiles = (List<LaunchFile>)bf.Deserialize(ms);
						}
						catch (Exception e)
						{
							Logging.PTLog("An error occurred while deserializing. {0}", e.Message);
							// A failed read yields an empty list, which a later SaveAll stores
							// over the old bytes.
							return _launchFiles = new List<LaunchFile>();
						}
						return _launchFiles;
					}
				}
					
				return _launchFiles;
			}
			// Setting the list changes only the cache; the stored bytes change on SaveAll.
			set { _launchFiles = value; }
		}

		/// <summary>
		/// Numbers the items in the given order of their paths (the list as shown), which is the
		/// order they are launched in.
		/// </summary>
		public void setOrder(IEnumerable<string> launchPaths)
		{
			int index = 0;
			foreach (var path in launchPaths)
			{
				// Paths not found use up no number, so paths a, x, b with x absent give a=0 and
				// b=1.
				var lf = launchFiles.Find(x => x.LaunchPath == path);
				if (lf != null)
					lf.Index = index++;
			}
		}

		public void SaveAll()
		{
			// The dependency property is set on its dispatcher's thread.
			Dispatcher.Invoke(
				new Action(() =>
				{
					using (var ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(ms, _launchFiles);
						launchFileData = ms.ToArray();
					}
				}));


		}
	}

	public static class SendNotificationHelper
	{
		public static void SendNotification()
		{
			new Notification(Properties.Strings.toolName, "pack://application:,,,/Images/appIcon.ico")
			{
				Title = Properties.Strings.notifSubtitle,
				Subtitle = Properties.Strings.informTxt,
				ActionButtonTitle = Properties.Strings.removeFromSet,
				OtherButtonTitle = Properties.Strings.close,
				ButtonAction = new ExecuteAction(Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location), collectInvalidItems())
			}.show();
		}

		private static string collectInvalidItems()
		{
			// Two invalid paths p and q give NotificationArg followed by ` "p" "q"`.
			return App.NotificationArg + string.Join("", App.Prefs.launchFiles.Where(lf => lf.IsInvalid).Select(x => " \"" + x.LaunchPath + "\""));
		}


		public static void RemoveInvalidFiles(string[] args, int idx)
		{
			// Only args from idx onward count as paths; entries already flagged invalid are
			// removed as well.
			var toRemove = args.Skip(idx).ToArray();

			App.Prefs.launchFiles.RemoveAll(x => x.IsInvalid || toRemove.Contains(x.LaunchPath));
			App.Prefs.SaveAll();

			if (Application.Current.MainWindow == null)
				Application.Current.Shutdown();
		}

	}



}
