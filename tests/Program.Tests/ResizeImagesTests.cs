/*
 * Runs ResizeImages' workers on generated pictures: LoadImage fills the engine's static list of
 * bitmaps, Recalculation estimates sizes, and Resize writes the converted files. ResizeEngine
 * keeps its input list and output folder in static state. The constructor therefore sets the base
 * folder under a fresh temp folder and clears both, and Dispose clears the list again. load and
 * resize start a worker and block on its completion event; resize also checks that progress ends
 * at 100 before listing the run's output folder. The cases cover pixel sizes, file-size targets,
 * adding folders with unreadable files, and plural wording.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using ResizeImages;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// ResizeImages' engine as DropPanel drives it: LoadImage, then LoadSize/Recalculation for the
    /// estimates, then Resize into the run's folder. DropPanel, MainWindow and App are WPF and are
    /// followed through the code instead.
    /// </summary>
    public class ResizeImagesTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ResizeImagesTests-" + Guid.NewGuid().ToString("N"));

        public ResizeImagesTests()
        {
            Directory.CreateDirectory(_dir);
            ResizeEngine.ConvertBaseFolder = Path.Combine(_dir, "out");   // the output folder, as DropPanel sets it
            ResizeEngine.RemoveAllInputBitmaps();
            ResizeEngine.ResetCurrentConvertFolder();
        }

        public void Dispose()
        {
            ResizeEngine.RemoveAllInputBitmaps();
            // Errors while deleting are ignored, so cleanup never fails a test.
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>A noisy picture, so that its encoded size depends on its pixel count and quality.</summary>
        string writeImage(string name, int w, int h, ImageFormat format)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The seed depends on the size, so a given picture comes out the same on every run.
            var random = new Random(w * 31 + h);
            using (var bmp = new Bitmap(w, h))
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), (x * 255) / w, (y * 255) / h));
                bmp.Save(path, format);
            }
            return path;
        }

        static void load(params string[] files)
        {
            var done = new ManualResetEventSlim();
            var worker = new LoadImage(files.ToList());
            // The completion event is hooked before Start, so a quick load is not missed.
            worker.OnAllImagesLoadCompleted += done.Set;
            worker.Start();
            Assert.True(done.Wait(30000));
        }

        static List<string> resize(Resize worker)
        {
            var done = new ManualResetEventSlim();
            bool ok = false;
            var progress = new List<int>();
            worker.ProgressChanged += p => { lock (progress) progress.Add(p); };
            worker.ResizeCompleted += () => { ok = true; done.Set(); };
            // A failure also ends the wait, and ok then stays false for the assertion below.
            worker.OnConversionFailed += done.Set;
            worker.Start();
            ResizeEngine.ResetCurrentConvertFolder();   // as DropPanel does right after Start
            Assert.True(done.Wait(60000));
            Assert.True(ok);
            // The last progress value must be 100, even though values may be added from other
            // threads.
            Assert.Equal(100, progress.Last());
            // Sorted by full path, so the files come in name order.
            return Directory.GetFiles(ResizeEngine.GetConvertedImagesFolder()).OrderBy(f => f).ToList();
        }

        static Size sizeOf(string path)
        {
            using (var img = Image.FromFile(path))
                return img.Size;
        }

        [Fact]
        public void ToAPixelSize_ProportionsKeptOrNot_IntoTheRunsFolder_AsTheChosenFormat()
        {
            string wide = writeImage("wide.png", 400, 200, ImageFormat.Png);
            string tall = writeImage(Path.Combine("sub", "tall.bmp"), 100, 300, ImageFormat.Bmp);
            load(wide, tall);

            // Width 100 and height 0 with proportions kept: 400x200 becomes 100x50, and the
            // 100x300 picture stays as it is.
            var kept = resize(new Resize(true, ResizeImageFormat.JPEG, 100, 0, false, ResizingMode.ImageSize, 0));
            Assert.Equal(new[] { "tall.jpg", "wide.jpg" }, kept.Select(Path.GetFileName));
            // The first run goes into Converted images under the base folder set in the
            // constructor.
            Assert.Equal(Path.Combine(_dir, "out", "Converted images"), Path.GetDirectoryName(kept[0]));
            Assert.Equal(new Size(100, 300), sizeOf(kept[0]));
            Assert.Equal(new Size(100, 50), sizeOf(kept[1]));
            Assert.Equal(ImageFormat.Jpeg.Guid, Image.FromFile(kept[1]).RawFormat.Guid);

            // A box with proportions kept: the image fits inside it
            var boxed = resize(new Resize(true, ResizeImageFormat.Original, 80, 80, false, ResizingMode.ImageSize, 0));
            Assert.NotEqual(Path.GetDirectoryName(kept[0]), Path.GetDirectoryName(boxed[0]));   // a new folder per run
            Assert.Equal(new[] { "tall.bmp", "wide.png" }, boxed.Select(Path.GetFileName));
            // Fitting 100x300 into 80x80 gives height 80 and width 80 × 100 / 300 ≈ 26.7, rounded
            // to 27. 400x200 gives 80x40.
            Assert.Equal(new Size(27, 80), sizeOf(boxed[0]));
            Assert.Equal(new Size(80, 40), sizeOf(boxed[1]));

            // Proportions off, with only a height: the width of 0 leaves each width as it was.
            var free = resize(new Resize(false, ResizeImageFormat.PNG, 0, 60, false, ResizingMode.ImageSize, 0));
            Assert.Equal(new Size(100, 60), sizeOf(free[0]));
            Assert.Equal(new Size(400, 60), sizeOf(free[1]));
        }

        [Theory]
        [InlineData(ResizeImageFormat.JPEG, 30)]
        [InlineData(ResizeImageFormat.PNG, 60)]
        public void ToAFileSize_TheOutputFitsTheTarget(ResizeImageFormat format, int kb)
        {
            string photo = writeImage("photo.png", 500, 400, ImageFormat.Png);
            load(photo);
            // The source is more than three times the target (counting 1000 bytes per KB), so it
            // has to shrink to fit.
            Assert.True(new FileInfo(photo).Length > kb * 1000 * 3);

            var estimate = new ManualResetEventSlim();
            var recalculation = new Recalculation(format, true, 0, 0, kb, false, ResizingMode.FileSize);
            recalculation.OnRecalculationComplete += estimate.Set;
            recalculation.Start();
            Assert.True(estimate.Wait(60000));
            // The estimate, in KB, already lies within the target before any file is written.
            Assert.InRange(ResizeEngine.GetTotalNewBitmapSize(), 1, kb);

            var output = resize(new Resize(true, format, 0, 0, false, ResizingMode.FileSize, kb)).Single();
            // The file fits the target at 1000 bytes per KB and is no smaller than a quarter of
            // it.
            Assert.InRange(new FileInfo(output).Length, kb * 1000 / 4, kb * 1000);
        }

        [Fact]
        public void Adding_FoldersAreSearchedForImages_UnreadableOnesCounted_TotalsAndRemoval()
        {
            string a = writeImage(Path.Combine("album", "a.png"), 50, 40, ImageFormat.Png);
            string b = writeImage(Path.Combine("album", "deep", "b.jpg"), 30, 60, ImageFormat.Jpeg);
            File.WriteAllText(Path.Combine(_dir, "album", "notes.txt"), "x");
            string broken = Path.Combine(_dir, "album", "broken.png");
            File.WriteAllText(broken, "not a picture");

            // The folder and a file inside it are both passed, yet a appears only once in the
            // result.
            var files = ResizeHelper.ExtractImagesFromFolderRecursively(new List<string> { Path.Combine(_dir, "album"), a });
            // notes.txt is left out while broken.png is kept, so the choice rests on the file
            // name, not its content.
            Assert.Equal(new[] { a, broken, b }.OrderBy(f => f), files.OrderBy(f => f));

            load(files.ToArray());
            // The unreadable file is counted among the inputs and as invalid, but the engine holds
            // no bitmap for it.
            Assert.Equal(3, InputBitmaps.Count);
            Assert.Equal(1, InputBitmaps.InvalidCount);
            Assert.Equal(2, ResizeEngine.BitmapCount());
            // The total is the bytes of the two readable files divided by 1000, using integer
            // division.
            Assert.Equal((new FileInfo(a).Length + new FileInfo(b).Length) / 1000, ResizeEngine.GetTotalBitmapsSize());
            // b is 30x60, so width 10 gives height 10 × 60 / 30 = 20. a is 50x40, so height 20
            // gives width 20 × 50 / 40 = 25.
            Assert.Equal(20, ResizeEngine.CalculateAspectRatioWidthHeight(b, 10, 0));
            Assert.Equal(25, ResizeEngine.CalculateAspectRatioWidthHeight(a, 0, 20));

            ResizeEngine.RemoveInputBitmap(a);
            Assert.Equal(1, ResizeEngine.BitmapCount());
            // After removal, the path is no longer known to the engine.
            Assert.Null(ResizeEngine.GetInputBitmap(a));
        }

        [Fact]
        public void OnlyUnreadableImages_TheResizeFails()
        {
            string broken = Path.Combine(_dir, "broken.jpg");
            File.WriteAllText(broken, "not a picture");
            load(broken);
            var failed = new ManualResetEventSlim();
            var worker = new Resize(true, ResizeImageFormat.PNG, 10, 10, false, ResizingMode.ImageSize, 0);
            worker.OnConversionFailed += failed.Set;
            // With no readable input, the worker reports failure rather than completion.
            worker.Start();
            Assert.True(failed.Wait(30000));
        }

        [Fact]
        public void TheImageCount_TakesItsPluralForm()
        {
            // The count text comes from the assembly's resources under imgCountDesc: singular for
            // 1, plural for 3.
            Assert.Equal("1 image", ToolboxCommon.Pluralize.Format(typeof(ResizeEngine).Assembly, "imgCountDesc", 1));
            Assert.Equal("3 images", ToolboxCommon.Pluralize.Format(typeof(ResizeEngine).Assembly, "imgCountDesc", 3));
        }
    }
}
