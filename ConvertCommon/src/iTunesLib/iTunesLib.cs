/*
 * Declares the parts of the iTunes COM type library that the iTunes class uses, as embedded
 * interop types tied to the real ones by Guid and TypeIdentifier. The runtime implements these
 * [ComImport] interfaces with COM wrappers. Each DispId names the matching dispatch member, and
 * the declared members and _VtblGap placeholders keep calls on the right slots. Casting between
 * the interfaces queries the COM object, and constructing iTunesApp goes through its CoClass.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    /// <summary>
    /// revealTrack casts a track from IITTrackCollection to this interface. That cast queries the
    /// COM object and throws InvalidCastException if the track lacks the interface; revealTrack
    /// catches it.
    /// </summary>
    [Guid("00D7FE99-7868-4CC7-AD9E-ACFD70D09566")]
    [TypeIdentifier]
    [ComImport]
    public interface IITFileOrCDTrack : IITTrack
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874932)]
        void Reveal();
    }

    [Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9")]
    [TypeIdentifier]
    [ComImport]
    public interface IITPlaylist : IITObject
    {
        /// <summary>
        /// The getter's BStr marshaling turns the COM string into a .NET string, which the iTunes
        /// class compares with "Home Videos".
        /// </summary>
        [DispId(1610743809)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743809)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743809)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// This is the track collection that the by-name indexer of IITTrackCollection searches.
        /// </summary>
        [DispId(1610809358)]
        IITTrackCollection Tracks
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809358)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// addFileToiTunes reads this collection by index from 1 to Count, and the foreach loops in the
    /// iTunes class enumerate it.
    /// </summary>
    [Guid("FF194254-909D-4437-9C50-3AAC2AE6305C")]
    [TypeIdentifier]
    [ComImport]
    public interface IITPlaylistCollection : System.Collections.IEnumerable
    {
        [DispId(1610743808)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            get;
        }

        [DispId(0)]
        IITPlaylist this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard COM new-enum member. The custom marshaler turns its
        /// IEnumVARIANT into an IEnumerator, which is what foreach over LibrarySource.Playlists
        /// uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// addFileToiTunes checks Kind to pick library sources, then reads Playlists from each of them.
    /// </summary>
    [Guid("AEC1C4D3-AEF1-4255-B892-3E3D13ADFDF9")]
    [TypeIdentifier]
    [ComImport]
    public interface IITSource : IITObject
    {
        [DispId(1610809344)]
        ITSourceKind Kind
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809344)]
            get;
        }

        [DispId(1610809347)]
        IITPlaylistCollection Playlists
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809347)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// addFileToiTunes walks this collection by index from 1 to Count.
    /// </summary>
    [Guid("2FF6CE20-FF87-4183-B0B3-F323D047AF41")]
    [TypeIdentifier]
    [ComImport]
    public interface IITSourceCollection : System.Collections.IEnumerable
    {
        [DispId(1610743808)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743808)]
            get;
        }

        [DispId(0)]
        IITSource this[[In] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Play is declared here, so the result of the Tracks lookup can call it without a cast.
    /// </summary>
    [Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1")]
    [TypeIdentifier]
    [ComImport]
    public interface IITTrack : IITObject
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void Play();
    }   

    [Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8")]
    [TypeIdentifier]
    [ComImport]
    public interface IITTrackCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// IndexerName gives this string indexer the method name ItemByName; otherwise a C# indexer
        /// would be named Item. The lookup matches a track by name.
        /// </summary>
        [DispId(1610743811)]
        [IndexerName("ItemByName")]
        IITTrack this[[In] [MarshalAs(UnmanagedType.BStr)] string Name]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// addFileToiTunes reaches this interface with as, which gives null instead of throwing for
    /// playlists that don't support it.
    /// </summary>
    [Guid("0A504DED-A0B5-465A-8A94-50E20D7DF692")]
    [TypeIdentifier]
    [ComImport]
    public interface IITUserPlaylist : IITPlaylist
    {
        /// <summary>
        /// The file path goes in as a BStr. addFileToiTunes passes engine.DestVideoPath and ignores
        /// the returned status.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874880)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IITOperationStatus AddFile([In] [MarshalAs(UnmanagedType.BStr)] string filePath);

        /// <summary>
        /// addFileToiTunes compares this with ITUserPlaylistSpecialKindMovies to find Movies
        /// playlists.
        /// </summary>
        [DispId(1610874887)]
        ITUserPlaylistSpecialKind SpecialKind
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610874887)]
            get;
        }
    }

    /// <summary>
    /// Members number from 0 in declaration order, so ITSourceKindLibrary is 1. The property
    /// returns the raw integer, so this order has to match the type library.
    /// </summary>
    [Guid("5F35912B-E633-4930-9E25-09489BAED75A")]
    [TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITSourceKind")]
    public enum ITSourceKind
    {
        ITSourceKindUnknown,
        ITSourceKindLibrary,
        ITSourceKindIPod,
        ITSourceKindAudioCD,
        ITSourceKindMP3CD,
        ITSourceKindDevice,
        ITSourceKindRadioTuner,
        ITSourceKindSharedLibrary
    }

    /// <summary>
    /// Numbering is by position here too, so ITUserPlaylistSpecialKindMovies is 7.
    /// </summary>
    [Guid("62BC24E6-5C77-4FB7-AA6C-B7FA40C6095D")]
    [TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITUserPlaylistSpecialKind")]
    public enum ITUserPlaylistSpecialKind
    {
        ITUserPlaylistSpecialKindNone,
        ITUserPlaylistSpecialKindPurchases,
        ITUserPlaylistSpecialKindITunesDJ,
        ITUserPlaylistSpecialKindPodcasts,
        ITUserPlaylistSpecialKindFolder,
        ITUserPlaylistSpecialKindVideos,
        ITUserPlaylistSpecialKindMusic,
        ITUserPlaylistSpecialKindMovies,
        ITUserPlaylistSpecialKindTVShows,
        ITUserPlaylistSpecialKindBooks,
        ITUserPlaylistSpecialKindITunesU,
        ITUserPlaylistSpecialKindGenius
    }

    /// <summary>
    /// Base of every iTunes object. No member of it is called, so none is declared.
    /// </summary>
    [Guid("9FAB0E27-70D7-4E3A-9965-B0C8B8869BB6")]
    [TypeIdentifier]
    [ComImport]
    public interface IITObject
    {
    }

    /// <summary>
    /// What IITUserPlaylist.AddFile returns. The caller ignores it, so no member is declared.
    /// </summary>
    [Guid("206479C9-FE32-4F9B-A18A-475AC939B479")]
    [TypeIdentifier]
    [ComImport]
    public interface IITOperationStatus
    {
    }

    /// <summary>
    /// The application interface. Only Sources (vtable slot 30) and LibrarySource (slot 60) are
    /// called; the _VtblGap members keep the slots before them, counted after IDispatch.
    /// </summary>
    [Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
    [TypeIdentifier]
    [ComImport]
    public interface IiTunes
    {
        /// <summary>
        /// The number after the underscore is the count of skipped slots. IDispatch fills slots 0
        /// to 6, these 23 take 7 to 29, and Sources lands on 30.
        /// </summary>
        void _VtblGap1_23();

        [DispId(1610743831)]
        IITSourceCollection Sources
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743831)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// These 29 slots take 31 to 59, so LibrarySource lands on 60.
        /// </summary>
        void _VtblGap2_29();

        /// <summary>
        /// revealTrack and playFileiniTunes enumerate this source's Playlists with foreach.
        /// </summary>
        [DispId(1610743861)]
        IITSource LibrarySource
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743861)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The iTunes application object: new iTunesApp() starts or attaches to iTunes through its
    /// class id.
    /// </summary>
    [Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
    [CoClass(typeof(iTunesAppClass))]
    [ComImport]
    public interface iTunesApp : IiTunes
    {
    }

    /// <summary>
    /// This class only carries the class id. With ClassInterfaceType.None it exposes no class
    /// interface, and new iTunesApp() creates the COM object from this Guid.
    /// </summary>
    [Guid("DC0C2640-1415-4644-875C-6F4D769839BA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class iTunesAppClass
    {
    }
}
