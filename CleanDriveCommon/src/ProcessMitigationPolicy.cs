using System;
using System.Runtime.InteropServices;
using System.Security;

namespace CleanDriveCommon
{
    static class ProcessMitigationPolicy
    {
        #region Types

        enum MitigationPolicy
        {
            ProcessRedirectionTrustPolicy = 16
        }
        [Flags]
        enum TrustPolicyFlags : uint
        {
            EnforceRedirectionTrust = 0x00000001,
            AuditRedirectionTrust = 0x00000002
        }
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY
        {
            internal TrustPolicyFlags Flags;
        }

        #endregion Types

        [DllImport("Kernel32.dll")]
        static extern Int32 SetProcessMitigationPolicy(MitigationPolicy policy,ref PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY lpBuffer, IntPtr dwLength);

        /// <summary>
        /// Asks Windows to enforce redirection trust for this process and returns true when the
        /// call succeeds. Only the enforce flag is set; audit mode is never requested. A Windows
        /// without the function (before Windows 8) gives false.
        /// </summary>
        internal static Boolean enableTrustMitigationPolicy()
        {
            var policy = new PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY();
            policy.Flags |= TrustPolicyFlags.EnforceRedirectionTrust;
            var size = Marshal.SizeOf<PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY>();
            try
            {
                return SetProcessMitigationPolicy(MitigationPolicy.ProcessRedirectionTrustPolicy, ref policy, new IntPtr(size)) != 0;
            }
            catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
            {
                return false;
            }
        }
    }
}
