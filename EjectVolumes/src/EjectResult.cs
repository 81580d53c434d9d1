/*
 * Turns the native eject result buffer into one toast message. The buffer starts with a
 * pointer-sized record count, followed directly by that many fixed-size records. Each record holds
 * a pointer to a UTF-16 volume name and a status, where 0 means failed. The method walks the
 * records by adding the marshalled struct size to a running pointer and logs each one. It then
 * picks the text from the counts: a named or plural success text, or a named or plural failure
 * text.
 */
using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace EjectVolumes
{
    /// <summary>
    /// Reads the result buffer that EjectVolumesCore.dll's DoEjectEx writes and words it for the
    /// toast.
    /// </summary>
    public static class EjectResult
    {
        /// <summary>
        /// One native record. The walk uses Marshal.SizeOf of this struct as its stride, so its
        /// field order and padding must match the native layout.
        /// </summary>
        internal struct EjectStatus
        {
            public IntPtr name;
            public int status;
        };

        internal struct EjectStatusList
        {
            public UIntPtr count;
        };

        /// <summary>
        /// The success flag is read only when the count is zero.
        /// </summary>
        public static string ejectResultToString(bool success, IntPtr data)
        {
            uint objCount;
            string firstName;
            IntPtr offset;
            int failedCount;

            EjectStatusList statuses = (EjectStatusList)Marshal.PtrToStructure(data, typeof(EjectStatusList));
            objCount = statuses.count.ToUInt32();
            if (objCount == 0)
            {
                // A failed call leaves the buffer unwritten: no records, and the eject failed.
                if (!success)
                {
                    Logging.PTLogExt("Eject failed with no result");
                    return Properties.Strings.failedMultipleNotificationText;
                }
                Logging.PTLogExt("No volumes to eject");
                return Properties.Strings.nothingToEjectNotificationText;
            }

            firstName = "";
            offset = IntPtr.Add(data, Marshal.SizeOf(typeof(EjectStatusList)));
            failedCount = 0;
            for(uint n = 0; n < objCount; ++n)
            {
                EjectStatus status = (EjectStatus)Marshal.PtrToStructure(offset, typeof(EjectStatus));
                string volName = Marshal.PtrToStringUni(status.name);

                // firstName ends as the first failed volume's name or, if nothing failed, the last
                // record's name. For example, [A ok, B failed, C ok] gives B with failedCount 1,
                // so the single-failure text names B.
                if (status.status == 0)
                {
                    if (failedCount == 0) firstName = volName;
                    ++failedCount;
                }
                else if (failedCount == 0) firstName = volName;

                Logging.PTLogExt("Eject item {0}: result = {1}; name = \"{2}\""
                    , n, (status.status == 0) ? "failed" : "succeeded", volName);

                offset = IntPtr.Add(offset, Marshal.SizeOf(typeof(EjectStatus)));
            }

            if (failedCount == 0)
            {
                return (objCount <= 1) ? string.Format(Properties.Strings.succeedNotificationText, firstName)
                    : Properties.Strings.succeedMultipleNotificationText;
            }
            else
            {
                return (failedCount <= 1) ? string.Format(Properties.Strings.failedNotificationText, firstName)
                    : Properties.Strings.failedMultipleNotificationText;
            }
        }
    }
}
