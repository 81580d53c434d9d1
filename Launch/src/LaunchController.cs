/*
 * Opens the saved launch items in their stored order. LaunchAction checks that each file, folder
 * or link is still valid and hands valid ones to LaunchItem. LaunchItem starts them with
 * Process.Start and turns known start failures into a LaunchResult. A message is shown for each
 * result other than NoError. Invalid items are flagged and skipped, and the return value reports
 * whether any were found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace Launch
{
	public static class LaunchController
	{
		/// <summary>
		/// PathNotFound and InvalidUrl get no text of their own; like Unknown, they get the
		/// errUnknown message.
		/// </summary>
		public enum LaunchResult
		{
			NoError,
			PathNotFound,
			FileNoAssociation,
			Unsupported,
			AccessDenied,
			InvalidUrl,
			Unknown
		}

		public static LaunchResult LaunchItem(LaunchFile item)
		{
			try
			{
				Process.Start(new ProcessStartInfo { FileName = item.LaunchPath });
			}
			catch (InvalidOperationException)
			{
				// Process.Start throws this, among other cases, when no file name is given, and it
				// is counted as a missing path.
				return LaunchResult.PathNotFound;
			}
			catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 193) //193:Unsupported when a URI with unkown protocol. 
			{
				return LaunchResult.Unsupported;
			}
			catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 483) //483:No default app for this url. 
			{
				return LaunchResult.FileNoAssociation;
			}
			catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 5) //5:Cannot launch the executable file. 
			{
				return LaunchResult.AccessDenied;
			}
			catch (System.ComponentModel.Win32Exception)
			{
				// Any other Win32 error code is reported as Unknown; exceptions of other types
				// pass to the caller.
				return LaunchResult.Unknown;
			}

			return LaunchResult.NoError;
		}

		private static string ConvertLaunchResultToString(LaunchResult result, string filename)
		{
			switch (result)
			{
				// Null means there is nothing to show.
				case LaunchResult.NoError:
					return null;
				case LaunchResult.Unsupported:
					return string.Format(Properties.Strings.errUnsupported, filename);
				case LaunchResult.AccessDenied:
					return string.Format(Properties.Strings.errAccessDenied, filename);
				case LaunchResult.FileNoAssociation:
					return string.Format(Properties.Strings.errFileAssociation, filename);
				default:
					return string.Format(Properties.Strings.errUnknown, filename);
			}
		}


		// Apart from LaunchAction, so that the launch itself runs where WPF does not load (tests).
		private static void showError(string errorMessage)
		{
			MsgBox.showModal(errorMessage, Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Exclamation);
		}

		/// <summary>
		/// Executes the launch function
		/// </summary>
		/// <returns><see langword="true"><c>true</c></see>, if no invalid items have been detected, otherwise <see langword="false"><c>false</c></see>.</returns>
		public static bool LaunchAction()
		{
			bool retVal = true;
			string errorMessage = null;
			// Runs in Index order. A failed check flags the item, makes the result false and moves
			// to the next item without any message.
			foreach (var lfile in App.Prefs.launchFiles.OrderBy(x => x.Index))
			{
				try
				{
					// Items of any other type skip the checks and go straight to launching.
					switch (lfile.LaunchType)
					{
						case LaunchType.File:
							if (!new FileInfo(lfile.LaunchPath).Exists)
							{
								retVal = false;
								lfile.IsInvalid = true;
								continue;
							}

							break;
						case LaunchType.Folder:
							if (!new DirectoryInfo(lfile.LaunchPath).Exists)
							{
								retVal = false;
								lfile.IsInvalid = true;
								continue;
							}
							break;
						case LaunchType.Link:
							if (!Uri.TryCreate(lfile.LaunchPath, UriKind.Absolute, out _))
							{
								retVal = false;
								lfile.IsInvalid = true;
								continue;
							}
							break;
					}


					// A launch error after a passed check shows a message but leaves the return
					// value true. Example: items A, a missing file B and C launch A and C, flag B
					// and return false.
					var result = LaunchItem(lfile);
					if ((errorMessage = ConvertLaunchResultToString(result, lfile.FileName)) != null)
						showError(errorMessage);
				}
				catch (Exception) //Invalid path in the set
				{
					// An exception from the checks or the launch, such as one for a malformed
					// path, also makes the result false, but does not flag the item.
					retVal = false;
				}
			}
			return retVal;
		}
	}
}
