/*
 * Reports that the tool may keep working after a signed trial expires.
 */
using ToolboxCommon.License;

namespace TransformText
{
    public class TransformTextLicenseApplyInfo : LicenseApplyInfo
    {
        public override bool canWorkAfterSignedTrialExpired()
        {
            return true;
        }
    }
}
