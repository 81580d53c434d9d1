/*
 * Checks how EjectResult.ejectResultToString words a native eject result, by building the result
 * buffer by hand in unmanaged memory. The eject helper allocates the buffer and one UTF-16 string
 * per volume, hands them over, and frees them all once the text comes back, so the text must be
 * built before the call returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EjectVolumes;
using Xunit;
using S = EjectVolumes.Properties.Strings;

namespace Program.Tests
{
    public class EjectVolumesTests
    {
        // Lays out the buffer as EjectVolumesCore.dll writes it: a pointer-sized count, then per
        // volume a UTF-16 name pointer and an int status (0 = failed), each record pointer-aligned.
        static string eject(bool success, params (string name, int status)[] volumes)
        {
            // Each record takes two pointer slots, one for the name and one holding the int
            // status. On a 64-bit process, three volumes need 8 + 3 × 16 = 56 bytes.
            int record = 2 * IntPtr.Size;
            IntPtr data = Marshal.AllocHGlobal(IntPtr.Size + volumes.Length * record);
            var names = new List<IntPtr>();
            try
            {
                Marshal.WriteIntPtr(data, new IntPtr(volumes.Length));
                for (int i = 0; i < volumes.Length; i++)
                {
                    IntPtr name = Marshal.StringToHGlobalUni(volumes[i].name);
                    names.Add(name);
                    Marshal.WriteIntPtr(data, IntPtr.Size + i * record, name);
                    Marshal.WriteInt32(data, IntPtr.Size + i * record + IntPtr.Size, volumes[i].status);
                }
                return EjectResult.ejectResultToString(success, data);
            }
            finally
            {
                // The names are freed before the buffer that points at them, and only after the
                // call has returned its string.
                names.ForEach(Marshal.FreeHGlobal);
                Marshal.FreeHGlobal(data);
            }
        }

        [Fact]
        public void EjectResult_IsWordedFromTheNativeBuffer()
        {
            Assert.Equal(S.nothingToEjectNotificationText, eject(true));
            Assert.Equal(string.Format(S.succeedNotificationText, "USB (E:)"), eject(true, ("USB (E:)", 1)));
            Assert.Equal(S.succeedMultipleNotificationText, eject(true, ("E:", 1), ("F:", 1)));
        }

        [Fact]
        public void AFailedVolume_IsNamed_AndSeveralFailuresUseTheMultipleText()
        {
            // Only F: has status 0, so it is the one named. With two zero statuses no single name
            // is given.
            Assert.Equal(string.Format(S.failedNotificationText, "F:"), eject(false, ("E:", 1), ("F:", 0), ("G:", 1)));
            Assert.Equal(S.failedMultipleNotificationText, eject(false, ("E:", 1), ("F:", 0), ("G:", 0)));
        }

        [Fact]
        public void AFailedCall_WithAnUnwrittenBuffer_IsReportedAsFailed_NotAsNothingToEject()
        {
            // With no volumes the count is zero, yet a false success must still win over the
            // nothing-to-eject text.
            Assert.Equal(S.failedMultipleNotificationText, eject(false));
        }
    }
}
