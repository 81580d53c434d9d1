/*
 * Tests the checksum worker by building a HashAlgorithms without running its constructor, writing
 * temp files, and blocking on calculateHashAsync through .Result. Each test subscribes to the
 * worker's events before the call. It then checks both the returned string and which event fired:
 * completion with the result on success, failure for a missing file, and cancel for a token that
 * is already cancelled.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using VerifyChecksum;
using Xunit;

namespace Program.Tests
{
    public class VerifyChecksumTests
    {
        // HashAlgorithms' constructor reads App.Prefs, and App is a WPF Application that Mono
        // cannot load; the worker is made without it and given its algorithm the way start() does.
        static HashAlgorithms newWorker(string path)
        {
            // GetUninitializedObject skips every constructor and field initializer, so only
            // FilePath is set here and any field the constructor would fill stays at its default.
            var worker = (HashAlgorithms)FormatterServices.GetUninitializedObject(typeof(HashAlgorithms));
            worker.FilePath = path;
            return worker;
        }

        static string writeFile(string text)
        {
            // A GUID file name keeps parallel test runs from sharing a file; each caller deletes
            // its own file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Theory]
        [InlineData(ChecksumType.MD5, "25f9e794323b453885f5181f1b624d0b")]
        [InlineData(ChecksumType.SHA1, "f7c3bc1d808e04732adf679965ccc34ca7ae3441")]
        [InlineData(ChecksumType.SHA256, "15e2b0d3c33891ebb0f1ef609ec419420c20e320ce94c65fbc8c3312448eb225")]
        [InlineData(ChecksumType.SHA512, "d9e6762dd1c8eaf6d61b3c6192fc408d4d6d5f1176d0c29169bc24e71c3f274ad27fcd5811b313d681f7e55ec02d73d499c95455b6b5bb503acf574fba8ffe85")]
        [InlineData(ChecksumType.CRC32, "cbf43926")]
        public void EachAlgorithmHashesTheFile_AndResultIsSetWhenCompletionFires(ChecksumType type, string expected)
        {
            // The expected values are lowercase hex digests of these nine ASCII bytes, with CRC32
            // given as eight hex digits.
            string path = writeFile("123456789");
            var worker = newWorker(path);
            string seenInHandler = null;
            // Capturing w.Result in the handler proves Result is already assigned when the event
            // is raised, not only returned afterwards.
            worker.CalculationCompleted += w => seenInHandler = w.Result;

            string result = worker.calculateHashAsync(path, HashAlgorithms.createHashAlgorithm(type), CancellationToken.None).Result;

            Assert.Equal(expected, result);
            Assert.Equal(expected, seenInHandler);
            File.Delete(path);
        }

        [Fact]
        public void TheMessages_AreFoundInTheToolsResources()
        {
            Assert.Equal("Verify Checksum", VerifyChecksum.Properties.Strings.toolName);
            Assert.False(string.IsNullOrEmpty(ToolboxCommon.Properties.Strings.licenseError));
        }

        [Fact]
        public void AnUnreadableFile_ReachesTheFailureEvent()
        {
            // The file is never created, so reading it fails and there is nothing to delete
            // afterwards.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".missing");
            var worker = newWorker(path);
            HashAlgorithms failed = null;
            bool completed = false;
            worker.CalculationFailed += w => failed = w;
            worker.CalculationCompleted += w => completed = true;

            string result = worker.calculateHashAsync(path, HashAlgorithms.createHashAlgorithm(ChecksumType.SHA256), CancellationToken.None).Result;

            // A null result here means the failure is reported through the event, because a
            // faulted task would make .Result throw.
            Assert.Null(result);
            Assert.Same(worker, failed);
            Assert.False(completed);
        }

        [Fact]
        public void ACancelledCalculation_ReportsCancelAndNoResult()
        {
            string path = writeFile("123456789");
            var worker = newWorker(path);
            bool canceled = false;
            worker.CalculationCanceled += () => canceled = true;

            // A token constructed as cancelled means cancellation is requested before any hashing
            // starts.
            string result = worker.calculateHashAsync(path, HashAlgorithms.createHashAlgorithm(ChecksumType.MD5), new CancellationToken(true)).Result;

            Assert.Null(result);
            Assert.True(canceled);
            File.Delete(path);
        }
    }
}
