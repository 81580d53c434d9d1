/*
 * Checks that every EncodedTypes value casts to the ZXing BarcodeFormat of the same name. It also
 * checks that each type, given a sample text valid for it, renders through ZXing's Bitmap writer
 * to an image with both dark and light pixels.
 */
using System;
using System.Drawing;
using ToolboxCommon;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Program.Tests
{
    // CreatePanel (validation, sizes, save, copy, drag) is a WPF UserControl that Mono cannot
    // load; what runs here is the join it rests on: the type kept in the preferences, cast to
    // ZXing's format, drives the System.Drawing writer the panel uses.
    public class BarcodeGeneratorTests
    {
        [Fact]
        public void EveryEncodedType_CastsToTheZXingFormatOfItsName()
        {
            foreach (EncodedTypes type in Enum.GetValues(typeof(EncodedTypes)))
                Assert.Equal(type.ToString(), ((BarcodeFormat)type).ToString());
        }

        [Theory]
        [InlineData(EncodedTypes.AZTEC, "Hello")]
        [InlineData(EncodedTypes.DATA_MATRIX, "Hello")]
        [InlineData(EncodedTypes.QR_CODE, "Grüße 1")]
        [InlineData(EncodedTypes.CODABAR, "123456")]
        [InlineData(EncodedTypes.CODE_39, "HELLO-39")]
        [InlineData(EncodedTypes.CODE_93, "HELLO93")]
        [InlineData(EncodedTypes.CODE_128, "Hello 128")]
        [InlineData(EncodedTypes.EAN_8, "96385074")]
        [InlineData(EncodedTypes.EAN_13, "590123412345")]
        [InlineData(EncodedTypes.ITF, "1234")]
        [InlineData(EncodedTypes.UPC_A, "03600029145")]
        [InlineData(EncodedTypes.MSI, "1234")]
        [InlineData(EncodedTypes.PLESSEY, "1234")]
        [InlineData(EncodedTypes.PDF_417, "Hello")]
        public void EachType_MakesABarcodeBitmap(EncodedTypes type, string text)
        {
            var writer = new BarcodeWriter { Format = (BarcodeFormat)type, Options = new EncodingOptions { Width = 300, Height = 200 } };
            // UTF-8 lets the QR code carry non-ASCII text. Each sample fits its format, for
            // example 12 digits for EAN-13 and 11 for UPC-A, to which the writer adds the check
            // digit.
            writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "utf-8");

            using (Bitmap bitmap = writer.Write(text))
            {
                // This lets the image come out smaller than the requested 300 by 200, down to 200
                // by 100.
                Assert.True(bitmap.Width >= 200 && bitmap.Height >= 100);
                bool dark = false, light = false;
                // Sampling every other pixel in both directions reads a quarter of them, which is
                // enough to find both shades.
                for (int x = 0; x < bitmap.Width; x += 2)
                    for (int y = 0; y < bitmap.Height; y += 2)
                    {
                        if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                            dark = true;
                        else
                            light = true;
                    }
                Assert.True(dark && light);
            }
        }
    }
}
