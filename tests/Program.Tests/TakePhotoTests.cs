using System;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    // TakePhoto's App, windows and camera frames (CaptureFormat carries a WPF PixelFormat) need
    // PresentationCore/Framework, which Mono does not have; the photo's file name is made from the
    // tool's own string and the shared date formatting, as App.GetCaptureFilename joins them.
    public class TakePhotoTests
    {
        [Fact]
        public void ThePhotoIsNamedAfterTheDateAndTime_AsAPng()
        {
            string name = Utils.defaultFormatDateTime(TakePhoto.Properties.Strings.captureFilename, new DateTime(2026, 3, 7, 9, 5, 2));

            Assert.Equal("Photo 2026-03-07 at 09.05.02.png", name);
        }
    }
}
