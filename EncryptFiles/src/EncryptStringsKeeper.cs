/*
 * Supplies the shared archive code with EncryptFiles' texts, choosing encryption or decryption
 * wording by the mode fixed at construction.
 */
using ArchiveCommon;
using EncryptFiles.Properties;

namespace EncryptFiles
{
	/// <summary>EncryptFiles' words for the shared archive texts, for encryption or decryption.</summary>
	public class EncryptStringsKeeper : StringsKeeper
	{
		private readonly EncryptMode _mode;

		public EncryptStringsKeeper(EncryptMode mode)
		{
			_mode = mode;
		}

		/// <summary>
		/// Failed and FailedToProcess share one text, and the password message is the same in both
		/// modes. Values not listed return an empty string.
		/// </summary>
		public string getByEnum(CommonStrings str)
		{
			bool decrypt = _mode == EncryptMode.Decrypt;
			switch (str)
			{
				case CommonStrings.cPrcentValue:
					// Keeps {0} as a format placeholder for the caller to fill with the
					// percentage.
					return "{0}% " + (decrypt ? Strings.decryptPercentMsg : Strings.encryptPercentMsg);
				case CommonStrings.Completed:
					return decrypt ? Strings.decrypted : Strings.encrypted;
				case CommonStrings.Failed:
				case CommonStrings.FailedToProcess:
					return decrypt ? Strings.decryptionFailed : Strings.encryptionFailed;
				case CommonStrings.FinishedWithErrors:
					return decrypt ? Strings.decryptionFinishedWithErrors : Strings.encryptionFinishedWithErrors;
				case CommonStrings.cPasswordIncorrect:
					return Strings.errIncorrectPwd;
				case CommonStrings.cSourceArchiveError:
					return decrypt ? Strings.failedtoDecrypt : Strings.failedtoEncrypt;
				case CommonStrings.ToolIcon:
					return "pack://application:,,,/EncryptFiles;component/Images/appIcon.ico";
				case CommonStrings.ToolName:
					return Strings.toolName;
				default:
					return "";
			}
		}
	}
}
