/*
 * Lets the tool keep working after a signed trial has expired.
 */
namespace TakePhoto
{
    using ToolboxCommon.License;

    public class TakePhotoLicenseApplyInfo : LicenseApplyInfo
    {
        public override bool canWorkAfterSignedTrialExpired()
        {
            return true;
        }
    }
}
