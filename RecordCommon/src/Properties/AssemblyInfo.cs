using System.Runtime.CompilerServices;

// The tests go through FilesHelper and RecordHelper's own constructor.
[assembly: InternalsVisibleTo("Program.Tests")]
