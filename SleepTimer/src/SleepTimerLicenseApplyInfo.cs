using StateCommon;
using ToolboxCommon.License;

namespace SleepTimer
{
    /// <summary>
    /// Licence rules for this tool. Only the expired-trial case is overridden.
    /// </summary>
    public class SleepTimerLicenseApplyInfo : LicenseApplyInfo
    {
        public override bool canWorkAfterSignedTrialExpired() // Can sleep timer countdown when trial has expired?
        {
            return true;
        }
    }
}
