/*
 * Drives iTunes through COM. It reveals or plays a track, looked up by file name, in the Home
 * Videos playlist, and adds a converted file to the Movies playlists of library sources. Each
 * method creates its own iTunesApp and catches every exception, logging it instead of passing it
 * on. Adding runs on a thread pool thread, marks the engine once for each Movies playlist that
 * takes the file, and on failure shows a modal message box through the dispatcher.
 */
using iTunesLib;
using System;
using System.Threading;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ConvertCommon.Properties;
using System.IO;
using System.Collections.Concurrent;

namespace ConvertCommon
{
    /// <summary>
    /// Handles everything about iTunes. 
    /// </summary>
    public class iTunes
    {
        const string HOME_VIDEOS = "Home Videos";

        /// <summary>
        /// The static constructor fills Instance once. The class holds no state except a constant,
        /// so every caller shares this one object.
        /// </summary>
        public static iTunes Instance { get; private set; }

        static iTunes()
        {
            Instance = new iTunes();
        }

        public void revealTrack(string filePath)
        {
            try
            {
                iTunesApp app = new iTunesApp();

                foreach (IITPlaylist item in app.LibrarySource.Playlists)
                {
                    // Tracks are found by file name without folder or extension, so
                    // C:\out\clip.mp4 looks up "clip". The cast is needed because Reveal is
                    // declared only on IITFileOrCDTrack, and ?. skips the call when the lookup
                    // gives null.
                    if (item.Name == HOME_VIDEOS)
                    {
                        ((IITFileOrCDTrack)item.Tracks[Path.GetFileNameWithoutExtension(filePath)])?.Reveal();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while trying to reveal track in iTunes", ex);
            }
        }

        public void playFileiniTunes(string filePath)
        {
            try
            {
                iTunesApp app = new iTunesApp();

                foreach (IITPlaylist playlist in app.LibrarySource.Playlists)
                {
                    if (playlist.Name == HOME_VIDEOS)
                    {
                        // Play is declared on IITTrack itself, so unlike revealTrack no cast is
                        // needed.
                        playlist.Tracks[Path.GetFileNameWithoutExtension(filePath)]?.Play();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.PTLog("An error occurred while trying to play video in itunes", ex);
            }
        }

        /// <summary>
        /// Adds file to the movies library in itunes.
        /// </summary>
        public void addFileToiTunes(ConvertEngine engine)
        {
            // The work is queued so the COM calls don't block the caller. Every exception is
            // caught inside the work item, so none escapes on the pool thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    iTunesApp app = new iTunesApp();
                    IITSourceCollection sources = app.Sources;
                    // The loops run from 1 to Count inclusive, because the iTunes COM collections
                    // are indexed from 1.
                    for (int i = 1; i <= sources.Count; i++)
                    {
                        if (sources[i].Kind == ITSourceKind.ITSourceKindLibrary)
                        {
                            IITPlaylistCollection playlists = sources[i].Playlists;
                            for (int j = 1; j <= playlists.Count; j++)
                            {
                                IITUserPlaylist playlist = playlists[j] as IITUserPlaylist;
                                // as yields null for playlists that are not user playlists, so
                                // only user playlists of the Movies kind receive the file.
                                if (playlist != null && playlist.SpecialKind == ITUserPlaylistSpecialKind.ITUserPlaylistSpecialKindMovies)
                                {
                                    playlist.AddFile(engine.DestVideoPath);
                                    engine.setiTunesAdded();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the exception's message is logged here, whereas revealTrack and
                    // playFileiniTunes pass the whole exception.
                    Logging.PTLog("iTunes could not be loaded", e.Message);
                    // The message box is not built directly on this pool thread; it is built
                    // inside Utils.execInDispatcher.
                    Utils.execInDispatcher(() => MsgBox.showModal(
                        Strings.iTunes_unableToPerform,
                        Strings.itunes,
                        MsgBoxButton.OK,
                        MsgBoxImage.Information,
                        string.Empty,
                        null,
                        null));
                }
            });
        }
    }
}
